using HarmonyLib;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Meltavio.CompletionistMap;

/// <summary>
/// Harmony patches on the game's map: keeps the plug-in joined to the map the game makes, tracks which map view shows,
/// and applies the quality-of-life options. Mod.Start applies them with PatchAll(typeof(MapPatches)).
/// </summary>
public static class MapPatches
{
    /// <summary>
    /// The zone shown in the quick map; null when the full map or no map is shown.
    /// </summary>
    public static GlobalEnums.MapZone? LatestDisplayedMapZone;

    /// <summary>
    /// Hover labels are drawn only while this is true: while the full map is open, not the quick map.
    /// </summary>
    public static bool CanShowCursor;

    // The plug-in's parts sit in one holder beside the map (Mod.CreateMapComponents), so the renderer found there tells
    // whether that map already has them.
    static MapMarkerRenderer RendererBeside(GameMap map) =>
        map.transform.parent.GetComponentInChildren<MapMarkerRenderer>(true);

    [HarmonyPostfix]
    [HarmonyPatch(typeof(GameManager), nameof(GameManager.SetGameMap))]
    public static void MapAppeared(GameMap map)
    {
        if (!map) return;
        // A map made anew (the old one destroyed) gets new parts: the old ones hold the old map's markers and labels.
        var replaced = (object)Utils.CachedMap != null && (object)Utils.CachedMap != map;
        Utils.CachedMap = map;
        if (replaced && RendererBeside(map)) Object.DestroyImmediate(RendererBeside(map).gameObject);
        if (!RendererBeside(map)) Mod.Instance.CreateMapComponents(map.transform.parent);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(GameMap), nameof(GameMap.TryOpenQuickMap))]
    public static void QuickMapOpened(GameMap __instance, bool __result)
    {
        if (!__result) return;
        LatestDisplayedMapZone = __instance.GetMapZoneFromSceneName(GameManager.instance.sceneName);
        CanShowCursor = false;
        var renderer = RendererBeside(__instance);
        if (renderer) renderer.RequestInSceneMapIcons();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(GameMap), nameof(GameMap.WorldMap))]
    public static void FullMapOpened()
    {
        LatestDisplayedMapZone = null;
        CanShowCursor = true;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(GameMap), nameof(GameMap.CloseQuickMap))]
    public static void MapClosed()
    {
        LatestDisplayedMapZone = null;
        CanShowCursor = false;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(GameMap), nameof(GameMap.IsLostInAbyssPreMap))]
    public static void AllowMapInAbyss(ref bool __result)
    {
        if (ModOptions.AllowMapInAbyssEarly.Value) __result = false;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(GameMap), nameof(GameMap.UpdateFleaPins))]
    public static void ShowFleaPins(GameMap __instance)
    {
        if (!ModOptions.AllowFleaPinsWithoutItems.Value) return;
        foreach (var pin in __instance.fleaPins)
            if (pin) pin.SetActive(true);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(SaveStats), nameof(SaveStats.UnlockedCompletionRate), MethodType.Getter)]
    public static void ShowCompletion(ref bool __result)
    {
        if (ModOptions.ShowSaveCompletionPercentile.Value) __result = true;
    }

    /// <summary>
    /// The game places the compass icon and resets its scale every frame, so the bob and pulse are added on top and never
    /// build up.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(GameMap), nameof(GameMap.PositionCompassAndCorpse))]
    public static void CompassPin(GameMap __instance)
    {
        var icon = __instance.compassIcon;
        if (!icon) return;
        // Only where the game could place it: a hero in a scene drawn on the map.
        if (ModOptions.AllowCompassPinWithoutItems.Value && HeroController.UnsafeInstance
            && __instance.mapCaches.ContainsKey(GameManager.instance.sceneName))
            icon.SetActive(true);
        if (!ModOptions.AnimateCompassPin.Value || !icon.activeSelf) return;

        var t = Time.unscaledTime;
        icon.transform.localPosition += new Vector3(0f, 0.08f * Mathf.Sin(t * 4f), 0f);
        icon.transform.localScale *= 1f + 0.15f * Mathf.Sin(t * 6f);
    }

    /// <summary>
    /// Moves the placement cursor to the mouse before the game places the pin: screen → HUD camera world → map quad
    /// (−0.5..0.5) → map camera viewport (0..1) → map camera world, the reverse of MapUtils.MapCameraToScreenSpace.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(MapMarkerMenu), nameof(MapMarkerMenu.PlaceMarker))]
    public static void PinAtMouse(MapMarkerMenu __instance)
    {
        if (!ModOptions.MapPinPlacementOnMouseCursor.Value || !__instance.placementCursor) return;
        var (mapCam, quad, hudCam) = MapUtils.GetMapCamera();
        var mouse = ActionHelpers.GetMousePosition();
        var viewport = (Vector2)quad.InverseTransformPoint(hudCam.ScreenToWorldPoint(new Vector3(mouse.x, mouse.y, 0f)))
                       + new Vector2(0.5f, 0.5f);
        var size = mapCam.orthographicSize;
        var onMap = mapCam.transform.position + new Vector3((viewport.x - 0.5f) * 2f * size * mapCam.aspect,
            (viewport.y - 0.5f) * 2f * size, 0f);
        __instance.placementCursor.position = new Vector3(onMap.x, onMap.y, __instance.placementCursor.position.z);
    }
}
