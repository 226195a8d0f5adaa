// Stand-in for the game: components of scene objects (saved bools, geo rocks, breakables, levers, gates) and the teleport map.
using System.Collections.Generic;
using GlobalEnums;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>An object whose state is a saved bool (a picked-up item, an opened door).</summary>
public class PersistentBoolItem : MonoBehaviour
{
    public PersistentItemData<bool> SerializedItemData = new();

    public bool GetCurrentValue() =>
        SceneData.instance.persistentBools.TryGetValue(SerializedItemData.SceneName, SerializedItemData.ID, out var saved)
            ? saved.Value
            : SerializedItemData.Value;
}

/// <summary>A rock that drops geo per hit; its hits left are saved in SceneData.geoRocks.</summary>
public class GeoRock : MonoBehaviour
{
    public FsmInt hitsInt = new();
    public string sceneName;
    public int geoPerHit = 5;

    public void Hit()
    {
        if (hitsInt.Value <= 0) return;
        hitsInt.Value--;
        HeroController.instance.AddGeo(geoPerHit);
        SceneData.instance.geoRocks.SetValue(new PersistentItemData<int> { SceneName = sceneName, ID = name, Value = hitsInt.Value });
    }
}

/// <summary>Breaks after some hits; hits left are saved in SceneData.persistentInts.</summary>
public class BreakableHolder : MonoBehaviour
{
    public int hitsLeft;
    public string sceneName;

    public void Hit()
    {
        if (hitsLeft <= 0) return;
        hitsLeft--;
        SceneData.instance.persistentInts.SetValue(new PersistentItemData<int> { SceneName = sceneName, ID = name, Value = hitsLeft });
    }
}

/// <summary>Breaks on one hit; saved in SceneData.persistentBools.</summary>
public class Breakable : MonoBehaviour
{
    public string sceneName;
    public bool IsBroken { get; private set; }

    public void Break(bool save = true)
    {
        if (IsBroken) return;
        IsBroken = true;
        if (save)
            SceneData.instance.persistentBools.SetValue(new PersistentItemData<bool> { SceneName = sceneName, ID = name, Value = true });
    }
}

public class Lever : MonoBehaviour
{
}

/// <summary>Passes hits on to its owner.</summary>
public class ReceivedDamageProxy : MonoBehaviour
{
}

/// <summary>Where the hero comes back after a hazard.</summary>
public class HazardRespawnMarker : MonoBehaviour
{
}

/// <summary>A gate: leads to a scene's entry gate.</summary>
public class TransitionPoint : MonoBehaviour
{
    public string targetScene;
    public string entryPoint;
}

/// <summary>Draws its object's box collider as an outline while IsShowing.</summary>
public class DebugDrawColliderRuntime : MonoBehaviour
{
    public static bool IsShowing { get; set; }
    GameObject outline;

    void Update()
    {
        if (!outline)
        {
            if (!IsShowing || !TryGetComponent<BoxCollider2D>(out var box)) return;
            outline = new GameObject("Collider Outline");
            outline.transform.SetParent(transform, false);
            var size = box.bounds.size;
            outline.AddComponent<SpriteRenderer>().sprite =
                Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, size.x * 100f, size.y * 100f), new Vector2(.5f, .5f));
            outline.GetComponent<SpriteRenderer>().color = Color.green;
        }
        outline.SetActive(IsShowing);
    }
}

public class SceneTeleportMap
{
    public class SceneInfo
    {
        public MapZone MapZone;
        public List<string> TransitionGates = new();
    }

    internal static Dictionary<string, SceneInfo> teleportMap = new();

    /// <summary>Every scene the hero can be sent to: its zone and its gates.</summary>
    public static Dictionary<string, SceneInfo> GetTeleportMap() => teleportMap;
}
