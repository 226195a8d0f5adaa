/*
 * Plugin entry point. Awake records the singleton that the Log property depends on. The Start
 * coroutine waits for the game manager, then applies Harmony patches, starts map data loading,
 * loads options, caches the GameMap and builds the mod's components. OnDestroy removes those
 * components and the patches.
 */
using System.Collections;
using BepInEx;
using BepInEx.Logging;
using Meltavio.CompletionistMap.Menu;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Meltavio.CompletionistMap;

[BepInPlugin(modGUID, modName, modVersion)]
public class Mod : BaseUnityPlugin
{
    private const string modGUID = "meltavio.completionistmap";
    public const string modName = "Completionist Map";
    private const string modVersion = "1.0.3";

    public static Mod Instance;
    internal static ManualLogSource Log => Instance.Logger;

    private readonly Harmony harmony = new(modGUID);
    
    private GameObject _holderGameObject;

    private void Awake()
    {
        // Only the first plugin instance is kept as the static singleton.
        if (Instance == null)
            Instance = this;

        Log.LogInfo($"Plugin {modName} is loaded!");
    }

    private IEnumerator Start()
    {
        // Yielding null re-checks once per frame until the game manager exists.
        while (!GameManager.UnsafeInstance)
            yield return null;

        harmony.PatchAll(typeof(MapPatches));
        harmony.PatchAll(typeof(QOLPatches));
        ModMapData.LoadMapLazyAsync();
        ModOptions.Load(this);

        // Including inactive objects lets the map be found even while it is hidden.
        Utils.CachedMap = FindFirstObjectByType<GameMap>(FindObjectsInactive.Include);
        if (Utils.CachedMap)
            CreateMapComponents(Utils.CachedMap.transform.parent);
    }

    private void OnDestroy()
    {
        Object.Destroy(_holderGameObject); // gameObject they are attached to will be destroyed.
        harmony.UnpatchSelf();
    }

    public void CreateMapComponents(Transform parent)
    {
        _holderGameObject = new GameObject("Completionist Map Scripts Holder");
        // Parenting to the map's parent keeps the components in the same hierarchy as the map.
        _holderGameObject.transform.SetParent(parent);
        var mapScanner = _holderGameObject.AddComponent<MapScanner>();
        _holderGameObject.AddComponent<MapMovement>();
        var mapOptionsUI = _holderGameObject.AddComponent<MapOptionsUI>();
        var mapMarkerRenderer = _holderGameObject.AddComponent<MapMarkerRenderer>();
        var mapTeleportMenu = _holderGameObject.AddComponent<MapTeleportMenu>();
        var mapMarkerHoverFeature = _holderGameObject.AddComponent<MapMarkerHoverFeature>();
        _holderGameObject.AddComponent<QOLContent>();

        // These assignments link the components after all have been added, since each needs
        // another's instance.
        mapTeleportMenu.Renderer = mapMarkerRenderer;
        mapMarkerRenderer.Scanner = mapScanner;
        mapMarkerHoverFeature.Renderer = mapMarkerRenderer;

        mapOptionsUI.Scanner = mapScanner;
    }
}
