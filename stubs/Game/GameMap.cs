// Stand-in for the game: the map (zones, scenes and their rectangles, pins, compass, player markers) and its cameras.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GlobalEnums;
using InControl;
using UnityEngine;

/// <summary>
/// The map object. Zones are children holding one GameMapScene per mapped scene; positions on the map are in this
/// object's local space (the marker root sits at its origin). The object is active only while a map view shows.
/// </summary>
public class GameMap : MonoBehaviour
{
    public class ZoneInfo
    {
        public MapZone zone;
        public ParentInfo parent;
        /// <summary>The PlayerData bool that says the zone's map is owned (empty: always owned).</summary>
        public string mapBool;

        public class ParentInfo
        {
            public GameObject Parent;
        }

        public class MapCache
        {
            public string sceneName;
            public GameObject gameObject;
            public GameMapScene gameMapScene;
            public ParentInfo mapParent;
        }
    }

    /// <summary>Scene name → where that scene is drawn on the map.</summary>
    public Dictionary<string, List<ZoneInfo.MapCache>> mapCaches = new();
    public List<ZoneInfo> zoneInfos = new();
    /// <summary>Every scene's zone, mapped or not.</summary>
    public Dictionary<string, MapZone> sceneZones = new();
    /// <summary>Scene → its size in scene units (for the hero's position on the map).</summary>
    public Dictionary<string, Vector2> sceneSizes = new();

    public GameObject[] mapMarkerTemplates;
    /// <summary>Player markers: [marker type, index]; inactive until placed.</summary>
    public GameObject[,] spawnedMapMarkers;
    public GameObject mapQuad;
    public GameObject compassIcon;
    public float compassScale = 1f;
    public string compassToolName = "Compass";
    public List<GameObject> fleaPins = new();
    public string fleaPinBool;
    public Vector2 panLimit = new(20f, 12f);

    public bool IsShown => gameObject.activeSelf;

    public MapZone GetMapZoneFromSceneName(string sceneName) =>
        sceneName != null && sceneZones.TryGetValue(sceneName, out var zone) ? zone : MapZone.NONE;

    /// <summary>Where a scene sits: its map scene, the object showing it and its centre in map space.</summary>
    public void GetSceneInfo(string sceneName, MapZone mapZone, out GameMapScene mapScene, out GameObject displayObject,
        out Vector2 worldOffset)
    {
        mapScene = null;
        displayObject = null;
        worldOffset = Vector2.zero;
        if (sceneName == null || !mapCaches.TryGetValue(sceneName, out var caches)) return;
        var cache = caches.Find(c => c.mapParent == ZoneOf(mapZone)?.parent) ?? caches[0];
        mapScene = cache.gameMapScene;
        displayObject = cache.gameObject;
        worldOffset = transform.InverseTransformPoint(displayObject.transform.position);
    }

    /// <summary>Maps a position in a scene of the given size (origin bottom left) into that scene's map rectangle, whose
    /// centre sits at scenePos in map space.</summary>
    public Vector2 GetMapPosition(Vector2 posInScene, GameMapScene mapScene, GameObject sceneObject, Vector2 scenePos,
        Vector2 sceneSize)
    {
        if (!mapScene && sceneObject) mapScene = sceneObject.GetComponent<GameMapScene>();
        if (!mapScene || !mapScene.BoundsSprite) return scenePos;
        var bounds = mapScene.BoundsSprite.bounds;
        var relative = new Vector2(sceneSize.x > 0 ? posInScene.x / sceneSize.x : .5f,
            sceneSize.y > 0 ? posInScene.y / sceneSize.y : .5f);
        return scenePos + new Vector2(bounds.min.x + relative.x * bounds.size.x, bounds.min.y + relative.y * bounds.size.y);
    }

    /// <summary>Moves the map to a panned position, kept within the map's limits.</summary>
    public void UpdateMapPosition(Vector3 position)
    {
        transform.localPosition = new Vector3(Mathf.Clamp(position.x, -panLimit.x, panLimit.x),
            Mathf.Clamp(position.y, -panLimit.y, panLimit.y), position.z);
    }

    ZoneInfo ZoneOf(MapZone zone) => zoneInfos.Find(z => z.zone == zone);

    bool OwnsMap(ZoneInfo zone) =>
        string.IsNullOrEmpty(zone.mapBool) || PlayerData.instance.mapAllRooms || PlayerData.instance.GetBool(zone.mapBool);

    /// <summary>The quick map: only the current zone, and only when its map is owned. Outputs the zone's name.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryOpenQuickMap(out string displayName)
    {
        var zone = ZoneOf(GetMapZoneFromSceneName(GameManager.instance.sceneName));
        displayName = zone?.zone.ToString() ?? "";
        if (zone == null || !OwnsMap(zone)) return false;
        foreach (var z in zoneInfos) z.parent.Parent.SetActive(z == zone);
        Show();
        return true;
    }

    /// <summary>The full map: every zone whose map is owned.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WorldMap()
    {
        foreach (var z in zoneInfos) z.parent.Parent.SetActive(OwnsMap(z));
        Show();
    }

    /// <summary>Closes the map view (quick or full).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseQuickMap()
    {
        gameObject.SetActive(false);
        if (mapQuad) mapQuad.SetActive(false);
    }

    /// <summary>In the Abyss without its map the map won't open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsLostInAbyssPreMap()
    {
        var zone = ZoneOf(MapZone.ABYSS);
        return GetMapZoneFromSceneName(GameManager.instance.sceneName) == MapZone.ABYSS && (zone == null || !OwnsMap(zone));
    }

    /// <summary>Puts the compass icon at the hero's map position; it shows only while the compass tool is equipped.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PositionCompassAndCorpse()
    {
        if (!compassIcon) return;
        var hero = HeroController.UnsafeInstance;
        var scene = GameManager.instance.sceneName;
        GetSceneInfo(scene, GetMapZoneFromSceneName(scene), out var mapScene, out var display, out var offset);
        compassIcon.transform.localScale = Vector3.one * compassScale;
        if (!hero || !mapScene)
        {
            compassIcon.SetActive(false);
            return;
        }
        sceneSizes.TryGetValue(scene, out var size);
        compassIcon.transform.localPosition = GetMapPosition(hero.transform.position, mapScene, display, offset, size);
        compassIcon.SetActive(HeroController.IsToolEquipped(compassToolName));
    }

    /// <summary>Flea pins show only once the player holds what marks them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFleaPins()
    {
        var marked = PlayerData.instance.GetBool(fleaPinBool);
        foreach (var pin in fleaPins)
            if (pin) pin.SetActive(marked);
    }

    /// <summary>Scene rectangles are drawn only for mapped (or all, with mapAllRooms) scenes.</summary>
    void UpdateMappedScenes()
    {
        var pd = PlayerData.instance;
        foreach (var (sceneName, caches) in mapCaches)
            foreach (var cache in caches)
                cache.gameMapScene.area.SetActive(pd.mapAllRooms || pd.scenesMapped.Contains(sceneName));
    }

    void Show()
    {
        UpdateMappedScenes();
        UpdateFleaPins();
        gameObject.SetActive(true);
        if (mapQuad) mapQuad.SetActive(true);
        PositionCompassAndCorpse();
    }

    void Update() => PositionCompassAndCorpse();
}

/// <summary>One scene's rectangle on the map. BoundsSprite's bounds are the rectangle in local space.</summary>
public class GameMapScene : MonoBehaviour
{
    public string Name => gameObject.name;
    public Sprite BoundsSprite { get; set; }
    /// <summary>The drawn rectangle, shown once the scene is mapped.</summary>
    public GameObject area;

    /// <summary>The rectangle in world space.</summary>
    public bool TryGetSpriteBounds(ref Bounds bounds)
    {
        if (!BoundsSprite) return false;
        var local = BoundsSprite.bounds;
        var scale = transform.lossyScale;
        bounds = new Bounds(transform.TransformPoint(local.center),
            new Vector3(local.size.x * scale.x, local.size.y * scale.y, local.size.z * scale.z));
        return true;
    }
}

/// <summary>A camera whose picture is shown on a mesh that another camera sees.</summary>
public class CameraRenderToMesh : MonoBehaviour
{
    public Camera targetCamera;
    public Camera sourceCamera;
    public MeshRenderer meshRenderer;
}

/// <summary>The map's player-marker menu: a placement cursor moved by the arrow keys, and the markers left per type.</summary>
public class MapMarkerMenu : MonoBehaviour
{
    public TMProOld.TextMeshPro[] amounts;
    public Transform placementCursor;
    public GameMap gameMap;
    public Camera mapCamera;
    public int selectedType;
    public float cursorSpeed = 6f;

    void OnEnable()
    {
        if (placementCursor && mapCamera)
            placementCursor.position = new Vector3(mapCamera.transform.position.x, mapCamera.transform.position.y, 0f);
        UpdateAmounts();
    }

    void Update()
    {
        var keys = InputManager.KeyboardProvider;
        var move = new Vector2((keys.GetKeyIsPressed(Key.RightArrow) ? 1 : 0) - (keys.GetKeyIsPressed(Key.LeftArrow) ? 1 : 0),
            (keys.GetKeyIsPressed(Key.UpArrow) ? 1 : 0) - (keys.GetKeyIsPressed(Key.DownArrow) ? 1 : 0));
        placementCursor.position += (Vector3)(move * (cursorSpeed * Time.unscaledDeltaTime));
    }

    /// <summary>Places the next free marker of the selected type where the placement cursor is.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PlaceMarker()
    {
        for (var i = 0; i < gameMap.spawnedMapMarkers.GetLength(1); i++)
        {
            var marker = gameMap.spawnedMapMarkers[selectedType, i];
            if (marker.activeSelf) continue;
            var position = gameMap.transform.InverseTransformPoint(placementCursor.position);
            marker.transform.localPosition = new Vector3(position.x, position.y, 0f);
            marker.SetActive(true);
            UpdateAmounts();
            return true;
        }
        return false;
    }

    void UpdateAmounts()
    {
        for (var type = 0; type < amounts.Length && type < gameMap.spawnedMapMarkers.GetLength(0); type++)
        {
            var left = 0;
            for (var i = 0; i < gameMap.spawnedMapMarkers.GetLength(1); i++)
                if (!gameMap.spawnedMapMarkers[type, i].activeSelf) left++;
            amounts[type].text = left.ToString();
        }
    }
}

/// <summary>Parts of a marker template that only the inventory's marker menu uses.</summary>
public class InvMarker : MonoBehaviour
{
}

public class InvMarkerCollide : MonoBehaviour
{
}

/// <summary>A game pin on the map. CycleState re-applies the pins' visibility rules after the save changed.</summary>
public class MapPin : MonoBehaviour
{
    public static void CycleState()
    {
        foreach (var map in FindObjectsByType<GameMap>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            map.UpdateFleaPins();
    }
}
