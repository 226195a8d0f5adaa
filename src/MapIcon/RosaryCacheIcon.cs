using UnityEngine;

namespace Meltavio.CompletionistMap.MapIcon;

/// <summary>
/// Map icon for a rosary cache, cleared once its hit state reaches the last one, the emptied cache.
/// The hit state is an index saved as a persistent int under the scene path and the object's name.
/// </summary>
public class RosaryCacheIcon : IMapIcon
{
    public Serialized.Hierarchy Hierarchy { get; }
    public List<Serialized.FsmFlag> Flags { get; } = new();

    public string Id { get; }
    public string Details { get; }
    public string Localized => null;
    public List<FlagTest> HideTests = new();
    public bool ChecksSelfEnabled => false;
    public IMapFilter Filter => MapFilters.Geo;
    public List<IMapIcon> RelevantParents { get; set; } = new();
    public string CountKey { get; set; }

    private readonly int _hitStateCount;
    private readonly int _startingState;
    private bool _hiddenFromCount;
    private static readonly ColorCarrier _carrier = new();

    public RosaryCacheIcon(Serialized.RosaryCacheData cache)
    {
        Hierarchy = cache.Hierarchy;
        Id = "Rosary Cache";
        Details = cache.Hierarchy.Transforms[0].Controls.Name;
        _hitStateCount = cache.hitStateCount;
        _startingState = cache.startingState;
    }

    // Like geo rocks, any failing flag test hides the icon and leaves it out of the count.
    public bool HidesSelf
    {
        get
        {
            foreach (var test in HideTests)
            {
                if (!test.OkayToShow()) return true;
            }
            return false;
        }
    }

    public bool HiddenFromCount
    {
        get
        {
            foreach (var test in HideTests)
            {
                if (!test.OkayToCount()) return true;
            }
            return _hiddenFromCount;
        }
        set => _hiddenFromCount = value;
    }

    /// <summary>
    /// Without a save entry the cache is still in its starting state.
    /// </summary>
    public bool CoordinateIsCleared()
    {
        var state = SceneData.instance.persistentInts.TryGetValue(Hierarchy.CleanScenePath, Details, out var saved) ? saved.Value : _startingState;
        return state >= _hitStateCount - 1;
    }

    public bool HasReasonToHide() => false;

    public bool FastScanWhetherCoordinateIsComplete() => false;

    public void Stylize(GameObject marker, SpriteRenderer renderer)
    {
        _carrier.Clear();
        Filter.Style(marker, _carrier);
        renderer.color = _carrier.color;
        renderer.transform.localScale = Vector3.one * _carrier.localScale;
        if (_carrier.sprite)
            renderer.sprite = _carrier.sprite;
    }
}
