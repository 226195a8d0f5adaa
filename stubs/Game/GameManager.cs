// Stand-in for the game: the game manager (scenes, pause, the map it owns), the UI manager, the inventory and the title menu's save slot.
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

public class GameManager : MonoBehaviour
{
    static GameManager _instance;
    public static GameManager instance => _instance;
    public static GameManager UnsafeInstance => _instance;

    public class SceneLoadInfo
    {
        public string SceneName;
        public string EntryGateName;
        public float EntryDelay;
        public bool PreventCameraFadeOut;
        public bool WaitForSceneTransitionCameraFade;
        public bool EntrySkip;
        public bool IsFirstLevelForPlayer;
    }

    public string sceneName;
    public bool HasFinishedEnteringScene { get; set; }
    public bool isPaused;
    public GameMap gameMap;

    void Awake() => _instance = this;

    void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    public bool IsMenuScene() => StandIns.World.IsMenuScene(sceneName);

    public void SetPausedState(bool isPaused) => this.isPaused = isPaused;

    /// <summary>The game made (or replaced) its map.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetGameMap(GameMap map) => gameMap = map;

    /// <summary>Leaves the current scene and enters the given one on a later frame.</summary>
    public void BeginSceneTransition(SceneLoadInfo info)
    {
        HasFinishedEnteringScene = false;
        if (HeroController.UnsafeInstance) HeroController.UnsafeInstance.RelinquishControl();
        StartCoroutine(Transition(info));
    }

    IEnumerator Transition(SceneLoadInfo info)
    {
        yield return null;
        for (var wait = info.EntryDelay; wait > 0f; wait -= Time.unscaledDeltaTime) yield return null;
        StandIns.World.EnterScene(info.SceneName, info.EntryGateName);
    }

    /// <summary>Marks the scene entered a frame after it was built, and gives the hero control back.</summary>
    public IEnumerator FinishEnteringScene()
    {
        HasFinishedEnteringScene = false;
        yield return null;
        HasFinishedEnteringScene = true;
        if (HeroController.UnsafeInstance) HeroController.UnsafeInstance.RegainControl();
    }

    static readonly string[] variantSuffixes = { "_boss_defeated", "_boss", "_memory", "_preload" };

    /// <summary>A scene variant's base scene: "Bone_05_boss" → "Bone_05".</summary>
    public static string GetBaseSceneName(string fullSceneName) => InternalBaseSceneName(fullSceneName);

    public static string InternalBaseSceneName(string fullSceneName)
    {
        if (fullSceneName == null) return null;
        foreach (var suffix in variantSuffixes)
            if (fullSceneName.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase))
                return fullSceneName.Substring(0, fullSceneName.Length - suffix.Length);
        return fullSceneName;
    }
}

public class UIManager : MonoBehaviour
{
    public static UIManager instance;
    public InControl.InControlInputModule inputModule;

    void Awake() => instance = this;
}

/// <summary>The inventory; its "Inventory Control" FSM holds "Open" and has the "Open" and "Close" states.</summary>
public class InventoryPaneList : MonoBehaviour
{
    public bool allowSwapping = true;
    public bool CloseBlocked;
}

/// <summary>The inventory's map pane; its "UI Control" FSM zooms out.</summary>
public class InventoryMapManager : MonoBehaviour
{
    public bool isZoomed;

    /// <summary>Leaves any zoom and centres the map again.</summary>
    public void LockedZoomUndo()
    {
        isZoomed = false;
        var map = GameManager.instance.gameMap;
        if (map) map.UpdateMapPosition(Vector3.zero);
    }
}

/// <summary>A save's summary as the title menu shows it.</summary>
public class SaveStats
{
    public float completionPercentage;
    public bool unlockedCompletionRate;
    public string sceneName;

    public bool UnlockedCompletionRate
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => unlockedCompletionRate;
    }
}

/// <summary>The title menu's save slot: shows where the save is and, once unlocked, its completion. Clicking it starts play.</summary>
public class SaveSlotButton : MonoBehaviour, IPointerDownHandler
{
    public SaveStats saveStats;
    public TMProOld.TextMeshPro locationText;
    public TMProOld.TextMeshPro completionText;
    public string gate;

    void Update()
    {
        locationText.text = saveStats.sceneName;
        completionText.text = $"{saveStats.completionPercentage:0}%";
        completionText.gameObject.SetActive(saveStats.UnlockedCompletionRate);
    }

    public void OnPointerDown(PointerEventData eventData) =>
        GameManager.instance.BeginSceneTransition(new GameManager.SceneLoadInfo { SceneName = saveStats.sceneName, EntryGateName = gate });
}
