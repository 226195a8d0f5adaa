// Shared setup for the tests: a fresh game world with the plug-in joined as host/Program.cs joins it, and small helpers
// that drive it as the host does (frames, keys, the map). The engine and the plug-in keep static state, so tests run
// one at a time and every Start resets all of it first.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using InControl;
using Meltavio.CompletionistMap;
using Meltavio.CompletionistMap.MapIcon;
using Meltavio.CompletionistMap.Menu;
using StandIns;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestWorld
{
    public static readonly string ConfigPath = Path.GetFullPath(Path.Combine("BepInEx", "config", "meltavio.completionistmap.cfg"));
    public static MapScanner Scanner => Object.FindFirstObjectByType<MapScanner>();
    public static MapMarkerRenderer Renderer => Object.FindFirstObjectByType<MapMarkerRenderer>();
    public static GameMap Map => World.Map;
    public static Transform Hero => HeroController.instance.transform;

    /// <summary>Destroys every object and puts the engine's, the game's and the plug-in's statics back; the config
    /// file is deleted unless keepConfig.</summary>
    public static void Reset(bool keepConfig = false)
    {
        Engine.Reset();
        GameInput.Attach();
        Mod.Instance = null;
        ModMapData.Icons.Clear();
        ModMapData.Ready = false;
        ModMapData.Navigator = null;
        ModOptions.Toggles.Clear();
        MapPatches.LatestDisplayedMapZone = null;
        MapPatches.CanShowCursor = false;
        QOLContent.RefillToggle = true;
        QOLContent.PartialRefillToggle = false;
        MapTeleportMenu.ShowTeleportationMenu = false;
        Utils.CachedMap = null;
        ((System.Collections.IDictionary)typeof(Utils).GetField("_state", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null))!.Clear();
        if (!keepConfig && File.Exists(ConfigPath)) File.Delete(ConfigPath);
    }

    /// <summary>Resets, loads the world (a file beside the tests), adds the plug-in as BepInEx does and runs frames
    /// until the map data is Ready and the scanner has scanned (when the world starts in play).</summary>
    public static Mod Start(string world = "test_world.json", bool keepConfig = false)
    {
        Reset(keepConfig);
        World.Load(Path.Combine(AppContext.BaseDirectory, world));
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        var mod = manager.AddComponent<Mod>();
        RunUntil(() => ModMapData.Ready && (World.IsMenuScene(GameManager.instance.sceneName) || Scanner?.Version > 0));
        RunFrames(2);
        return mod;
    }

    public static void RunFrames(int count = 1)
    {
        for (int i = 0; i < count; i++) Engine.RunFrame();
    }

    /// <summary>Runs frames until the condition holds (the map data loads on a worker thread, so this waits a little
    /// between frames); fails after 10 s.</summary>
    public static void RunUntil(Func<bool> done, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("the condition never held");
            Engine.RunFrame();
            Thread.Sleep(1);
        }
    }

    /// <summary>Presses a key for one frame and releases it (the host's "key NAME").</summary>
    public static void Press(Key key)
    {
        GameInput.Hold(key); RunFrames();
        GameInput.Release(key); RunFrames();
    }

    /// <summary>Presses a mouse button, keeps it down for 6 frames and releases it (the host's "click").</summary>
    public static void Click(Mouse button)
    {
        GameInput.HoldMouse(button); RunFrames(6);
        GameInput.ReleaseMouse(button); RunFrames();
    }

    public static void OpenMap()
    {
        World.OpenMap();
        RunFrames(2);
    }

    /// <summary>Sets a SceneData bool, as the game saves a collected or opened object.</summary>
    public static void SetSceneBool(string scene, string id, bool value) =>
        SceneData.instance.persistentBools.SetValue(new PersistentItemData<bool> { SceneName = scene, ID = id, Value = value });

    /// <summary>The map data's icon with this id in this scene.</summary>
    public static IMapIcon Icon(string id, string scene) =>
        ModMapData.Icons.Single(i => i.Id == id && i.Hierarchy.CleanScenePath == scene);

    /// <summary>The marker object the renderer built for an icon (null when none was built).</summary>
    public static GameObject MarkerOf(IMapIcon icon) => Renderer.Markers.TryGetValue(icon, out var e) ? e.Root : null;

    /// <summary>The icons whose markers are shown on the map now.</summary>
    public static IMapIcon[] ShownMarkers() =>
        Renderer.Markers.Where(m => m.Value.Root.activeInHierarchy).Select(m => m.Key).ToArray();

    /// <summary>Where a point in map-camera space is drawn on screen, in pixels (for the mouse).</summary>
    public static Vector2 ScreenOf(Vector3 mapPoint) => MapUtils.MapCameraToScreenSpace(mapPoint, MapUtils.GetMapCamera());

    /// <summary>The filter panel's row for a filter (the object that gets the pointer events).</summary>
    public static GameObject Row(IMapFilter filter) =>
        Object.FindObjectsByType<FilterToggleButton>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(b => b.MapFilter == filter).gameObject;

    /// <summary>The text of the hover label, or null while it is hidden.</summary>
    public static string HoverText()
    {
        var holder = GameObject.Find("Mod Map Hover Text");
        return holder ? holder.GetComponentInChildren<TMProOld.TextMeshPro>().text : null;
    }

    /// <summary>Scene objects live as root objects: the one at this path, or null.</summary>
    public static GameObject SceneObject(string path) => GameObject.Find(path);
}
