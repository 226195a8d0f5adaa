/*
 * Moves the player to a chosen map location. Three entry points feed TryTeleportingToScene: an
 * F2-toggled IMGUI list of rendered map icons, map pins, and map scenes. TryTeleportingToScene
 * looks the scene up in SceneTeleportMap and starts StartRoutine_SwitchMap, which zooms out,
 * closes the inventory and begins a scene transition through the scene's first gate. Callers
 * wanting a precise landing spot also start SetPositionAfterSceneLoadFinishes, which places the
 * hero, searches for a clear spot and snaps the camera. IsTeleporting is the shared flag that
 * keeps the placement from running before the switch routine has finished.
 */
using System.Collections;
using System.Linq;
using HutongGames.PlayMaker;
using InControl;
using UnityEngine;
using Meltavio.CompletionistMap.MapIcon;

namespace Meltavio.CompletionistMap;

public class MapTeleportMenu : MonoBehaviour
{
    /// <summary>
    /// Static, so the toggle is shared by every instance; Update forces it off whenever teleports
    /// are disabled in the options.
    /// </summary>
    public static bool ShowTeleportationMenu = false;
    
    /// <summary>
    /// Supplies the icon list drawn by OnGUI; OnGUI reads it without a null check, so it must be
    /// assigned before the menu is shown.
    /// </summary>
    public MapMarkerRenderer Renderer;
    
    /// <summary>
    /// Scroll view viewport in screen pixels, 500 wide and 1080 tall, at the top-left corner.
    /// </summary>
    private Rect _windowSize = new(0f, 0f, 500f, 1080f);
    private Vector2 _debugScrollPosition = default;
    
    /// <summary>
    /// True for the whole of StartRoutine_SwitchMap; SetPositionAfterSceneLoadFinishes waits on it
    /// so the hero is not moved before the transition has been requested.
    /// </summary>
    public bool IsTeleporting;

    private void Update()
    {
        if(!GameManager.UnsafeInstance)
            return;
        
        // The null-conditional makes an unregistered option count as disabled, and hiding the menu
        // keeps it from staying open after the option is turned off.
        if (ModOptions.AllowTeleports?.Value != true)
        {
            ShowTeleportationMenu = false;
            return;
        }
        
        if (Utils.JustPressed(Key.F2))
        {
            ShowTeleportationMenu = !ShowTeleportationMenu;
        }
    }
    
    private IMapIcon? _latestCoord;

    private void OnGUI()
    {
        if(!ShowTeleportationMenu)
            return;
        
        var rendered = Renderer.Rendered;
        var scenes = ModMapData.Scenes;
        int heightOfEntry = 23;
        // One 23-pixel row per icon, e.g. 100 icons give a 2300-pixel scrollable content height.
        float fullMenuHeight = rendered.Count * heightOfEntry;
        
        // BeginScrollView runs before the map check, so the early return below must still pair it
        // with EndScrollView.
        _debugScrollPosition = GUI.BeginScrollView(_windowSize, _debugScrollPosition, new Rect(0, 0, _windowSize.width + 30, fullMenuHeight));
        int i = 0;

        // Without the game map or scene data nothing can be looked up, so the view is closed with
        // nothing drawn.
        if (!Utils.TryGetMap(out GameMap map) || SceneData.instance is null)
        {
            GUI.EndScrollView();
            return;
        }

        // A copy of the skin's button style, so the larger left-aligned font does not leak into
        // other buttons.
        var style = new GUIStyle(GUI.skin.button);
        style.fontSize = 20;
        style.alignment = TextAnchor.MiddleLeft;
        
        // Sorting by scene path, then id, then details keeps rows in the same order on every OnGUI
        // call and groups them by scene.
        foreach (var icon in rendered
                     .OrderBy(x => x.Hierarchy.CleanScenePath)
                     .ThenBy(x => x.Id)
                     .ThenBy(x => x.Details))
        {
            // Row i sits at i times 23 pixels; i advances for every icon, clicked or not, so rows
            // never overlap. GUI.Button is true only on the event where the button is clicked.
            if (!GUI.Button(new Rect(0, i++ * heightOfEntry, _windowSize.width - 20f, heightOfEntry), $"{icon.Hierarchy.CleanScenePath} - {icon.Id}", style))
                continue;
            
            // Icons without a map cache entry are skipped; the first entry supplies the scene name
            // for the map lookup.
            if (!MapUtils.TryGetMapCache(icon, out var caches))
                continue;

            var c = caches[0];
            GameMapScene scene = default;
            GameObject displayObject = default;
            Vector2 worldOffset = default;
            map.GetSceneInfo(c.sceneName, map.GetMapZoneFromSceneName(c.sceneName), out scene, out displayObject, out worldOffset);
            
            // The key prefers the map scene path and falls back to the actual scene path when that
            // is null; icons whose scene is absent from ModMapData are skipped.
            if (!scenes.TryGetValue(icon.Hierarchy.MapScenePath ?? icon.Hierarchy.ActualScenePath, out var scene2))
                continue;
                
            var posInScene = map.GetMapPosition(icon.WorldPosition(), scene, displayObject, worldOffset, scene2.Size);

            TryTeleportingTo(icon);
        }

        GUI.EndScrollView();
    }

    /// <summary>
    /// Icon route: switches to the icon's clean scene path and, if that starts, queues placement at
    /// the icon's world position, passing the icon so placement can refine the spot from the scene
    /// object at its full path.
    /// </summary>
    public void TryTeleportingTo(IMapIcon coord)
    {
        var sceneHierarchy = coord.Hierarchy;
        if (!TryTeleportingToScene(sceneHierarchy.CleanScenePath))
            return;
        
        _latestCoord = coord;
        StartCoroutine(SetPositionAfterSceneLoadFinishes(coord.WorldPosition(), coord));
    }

    /// <summary>
    /// Returns true once the switch coroutine is started, not when the scene has loaded; false when
    /// no map is available or the path is not a key of the teleport map.
    /// </summary>
    public static bool TryTeleportingToScene(string scenePath)
    {
        if(!Utils.TryGetMap(out var map))
            return false;

        if (!SceneTeleportMap.GetTeleportMap().TryGetValue(scenePath, out var sceneInfo))
        {
            Mod.Log.LogWarning("Could not find scene: " + scenePath);
            return false;
        }

        // Being static, it finds a live MapTeleportMenu to host the coroutine, and that instance's
        // IsTeleporting flag is the one set.
        MapTeleportMenu mapTeleport = FindFirstObjectByType<MapTeleportMenu>();
        
        mapTeleport.StartCoroutine(mapTeleport.StartRoutine_SwitchMap(scenePath, map, sceneInfo));
        
        return true;
    }
    
    /// <summary>
    /// Order matters: zoom out and wait until the map is no longer zoomed, close the inventory FSM
    /// and quick map and wait until its Open bool clears, then unpause and begin the transition.
    /// </summary>
    private IEnumerator StartRoutine_SwitchMap(string scenePath, GameMap map, SceneTeleportMap.SceneInfo sceneInfo)
    {
        IsTeleporting = true;
        
        var inventory = FindFirstObjectByType<InventoryPaneList>();
        var fsm = PlayMakerFSM.FindFsmOnGameObject(inventory.gameObject, "Inventory Control");
        
        var mapManager = FindFirstObjectByType<InventoryMapManager>();
        _ = PlayMakerFSM.FindFsmOnGameObject(mapManager.gameObject, "Inventory Proxy");
        var controlFsm = PlayMakerFSM.FindFsmOnGameObject(mapManager.gameObject, "UI Control");

        controlFsm.SetState("Zoom Out");

        // This lookup includes inactive objects, unlike the one above.
        var inventoryMapManager = FindFirstObjectByType<InventoryMapManager>(FindObjectsInactive.Include);
        while (inventoryMapManager.isZoomed)
            yield return null;

        if (!fsm)
            Mod.Log.LogError("Didn't find inventory?!");

        fsm.SetState("Close");
        map.CloseQuickMap();
        
        while (fsm.GetFsmBoolIfExists("Open"))
            yield return null;

        Mod.Log.LogInfo("Teleporting!: " + scenePath);

        GameManager.instance.SetPausedState(false);
        // Enters through the first gate listed for the scene, with no entry delay and no camera
        // fade-out.
        GameManager.instance.BeginSceneTransition(new()
        {
            SceneName = scenePath,
            EntryGateName = sceneInfo.TransitionGates[0],
            EntryDelay = 0,
            PreventCameraFadeOut = true,
            WaitForSceneTransitionCameraFade = false,
            EntrySkip = true,
            IsFirstLevelForPlayer = false
        });
        GameManager.instance.SetPausedState(false);
        
        inventory.allowSwapping = true;
        inventory.CloseBlocked = false;
        
        IsTeleporting = false;
    }
    
    /// <summary>
    /// Turns a point on the map display into scene coordinates: local to the map scene, offset from
    /// the bounds sprite's minimum corner, divided by the bounds size, then scaled by the
    /// ModMapData scene size. E.g. bounds min (0,0), size (10,5) and local point (2.5,1) give
    /// (0.25,0.2); a scene size of (200,100) yields (50,20).
    /// </summary>
    private bool TryGetInScenePosition(Vector3 mapPosition, string scenePath, out Vector2 posInScene)
    {
        posInScene = new Vector2();
        
        if(!Utils.TryGetMap(out var map))
            return false;
                    
        // ModMapData keys scenes by asset path, while the teleport map uses the bare scene name.
        var sceneId = $"Assets/Scenes/Hornet/{scenePath}.unity";
        if (!ModMapData.Scenes.TryGetValue(sceneId, out var scene))
            return false;
                
        if (!SceneTeleportMap.GetTeleportMap().TryGetValue(scenePath, out var sceneInfo))
            return false;
                
        var zone = sceneInfo.MapZone;
        map.GetSceneInfo(scenePath, zone, out var displayScene, out _, out _);
                
        if(!displayScene || !displayScene.BoundsSprite)
            return false;
                    
        Vector3 pos = displayScene.transform.InverseTransformPoint(mapPosition);

        var bounds = displayScene.BoundsSprite.bounds;
        var localDiff = pos - bounds.min;

        var relative = new Vector2(
            localDiff.x / bounds.size.x,
            localDiff.y / bounds.size.y
        );
        posInScene = relative.MultiplyElements(scene.Size);
        return true;
    }
    
    /// <summary>
    /// Map-pin route: a pin named with the SavedFlea_ prefix carries its scene after the prefix,
    /// e.g. SavedFlea_Room_01 targets Room_01; any other pin uses the GameMapScene found on itself
    /// or a parent.
    /// </summary>
    public void TryTeleportingTo(Transform mapPin)
    {
        if(!Utils.TryGetMap(out var map))
            return;
        
        if (mapPin.name.StartsWith("SavedFlea_"))
        {
            var scenePath = mapPin.name.Substring("SavedFlea_".Length);

            if (TryTeleportingToScene(scenePath) && TryGetInScenePosition(mapPin.position, scenePath, out var posInScene))
                StartCoroutine(SetPositionAfterSceneLoadFinishes(posInScene));
            
            return;
        }
        
        GameMapScene mapScene = null;
        // Walks from the pin up through its parents until one has a GameMapScene; mapScene stays
        // null if the root is passed.
        for (var p = mapPin; p && !p.TryGetComponent(out mapScene); p = p.parent) { }

        if (!mapScene)
            return;
        
        TryTeleportingTo(mapScene, mapPin.position);
    }

    /// <summary>
    /// Tries the map scene's name, then drops up to two trailing underscore suffixes, e.g.
    /// Room_01_b, then Room_01, then Room. Stops at the first name the teleport map knows; with
    /// withPreciseTeleport false the hero stays at the entry gate.
    /// </summary>
    public void TryTeleportingTo(GameMapScene mapScene, Vector3 mapPosition, bool withPreciseTeleport = true, object? sourceObject = null)
    {
        if (TryTeleportingToScene(mapScene.Name))
        {
            if (withPreciseTeleport && TryGetInScenePosition(mapPosition, mapScene.Name, out var posInScene))
                StartCoroutine(SetPositionAfterSceneLoadFinishes(posInScene, sourceObject));
            
            return;
        }
        
        var sceneName = mapScene.Name;
        var foundIndex = sceneName.LastIndexOf("_", System.StringComparison.InvariantCultureIgnoreCase);
        // No underscore leaves no shorter name to try.
        if (foundIndex == -1) 
            return;
                
        sceneName = sceneName.Substring(0, foundIndex);
        if (TryTeleportingToScene(sceneName))
        {
            if (withPreciseTeleport && TryGetInScenePosition(mapPosition, sceneName, out var posInScene))
                StartCoroutine(SetPositionAfterSceneLoadFinishes(posInScene, sourceObject));
            return;
        }
        
        foundIndex = sceneName.LastIndexOf("_", System.StringComparison.InvariantCultureIgnoreCase);
        if (foundIndex == -1) 
            return;
               
        sceneName = sceneName.Substring(0, foundIndex);
        if (TryTeleportingToScene(sceneName))
        {
            if (withPreciseTeleport && TryGetInScenePosition(mapPosition, sceneName, out var posInScene))
                StartCoroutine(SetPositionAfterSceneLoadFinishes(posInScene, sourceObject));
        }
    }

    /// <summary>
    /// Waits for the switch routine to finish and then for the game to finish entering the scene,
    /// so the hero is not moved in the old scene or mid-load.
    /// </summary>
    private IEnumerator SetPositionAfterSceneLoadFinishes(Vector2 positionInScene, object? sourceObject = null)
    {
        while (IsTeleporting)
            yield return null;
        
        while(!GameManager.instance.HasFinishedEnteringScene)
            yield return null;
        
        // The hero is first set 2.5 units above the target.
        HeroController.instance.transform.SetPosition2D(positionInScene  + new Vector2(0f, 2.5f));
        
        if (sourceObject is IMapIcon coord)
        {
            Vector2 positionToSearchFrom = positionInScene;
            
            // GameObject.Find only returns active objects; with no match the search starts from
            // the given position.
            var foundGameObject = GameObject.Find(coord.FullPath());
            if (foundGameObject != null)
            {
                // Refinements apply in order and later ones override earlier ones: a Solid child's
                // box collider, the object's own collider when a child has a damage proxy, an
                // explode rock child, then a lever's collider.
                var targetGameObject = foundGameObject;
                
                Transform solidSearch = foundGameObject.transform.Find("Solid");
                if (solidSearch)
                    targetGameObject = solidSearch.gameObject;

                if (targetGameObject.TryGetComponent(out BoxCollider2D collider))
                    positionToSearchFrom = collider.bounds.center;
                
                if(foundGameObject.GetComponentInChildren<ReceivedDamageProxy>() && foundGameObject.TryGetComponent(out Collider2D coll2))
                    positionToSearchFrom = coll2.bounds.center;
                
                Transform? explodeRockTransform = foundGameObject.transform.Find("explode rock");
                if(explodeRockTransform)
                    positionToSearchFrom = explodeRockTransform.position;

                var lever = foundGameObject.GetComponentInChildren<Lever>();
                if (lever && lever.TryGetComponent(out coll2))
                    positionToSearchFrom = coll2.bounds.center;
            }
            
            // Runs even when no object was found, starting from the plain scene position.
            Teleport2D.TeleportToNearestClearSpot(HeroController.instance.gameObject, positionToSearchFrom);
            
            if (foundGameObject != null)
            { 
                // A Dir Check child's local offset is added after the clear-spot search.
                var searchTransform = foundGameObject.transform.Find("Dir Check");
                if (searchTransform != null)
                    HeroController.instance.gameObject.transform.position += searchTransform.transform.localPosition;
            }
        }

        var cameraController = FindFirstObjectByType<CameraController>();
        if (cameraController)
        {
            // The camera is snapped to the hero on ten consecutive frames, one per yield.
            for (int i = 0; i < 10; i++)
            {
                cameraController.PositionToHeroInstant(true);
                cameraController.transform.SetPosition2D(HeroController.instance.transform.position);
                
                yield return null;
            }
        }
        
        // Control and velocity are restored only after the camera loop; the locked zoom is undone
        // if an inventory map manager exists, even an inactive one.
        HeroController.instance.RegainControl();
        HeroController.instance.ResetVelocity();
        
        var inventoryMapManager = FindFirstObjectByType<InventoryMapManager>(FindObjectsInactive.Include);
        if (inventoryMapManager)
            inventoryMapManager.LockedZoomUndo();
    }

    /// <summary>
    /// Sorts all active hazard respawn markers by distance and takes the nearest; returns false
    /// with a null marker when none are active.
    /// </summary>
    private static bool TryGetClosestRespawnPoint(Vector2 positionInScene, out HazardRespawnMarker? respawnPoint)
    {
        respawnPoint = null;
        var respawnPoints = FindObjectsByType<HazardRespawnMarker>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        if (respawnPoints.Length != 0)
        {
            respawnPoint = respawnPoints
                .OrderBy(x => Vector2.Distance(x.transform.position, positionInScene)).First();
            
            return true;
        }

        return false;
    }
}
