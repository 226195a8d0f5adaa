/*
 * Marks a geo rock on the map and treats it as complete once it has no hits left.
 * CoordinateIsCleared reads the rock's saved entry by scene name and id, and the fast scan reads
 * the hits of the live GeoRock component found by name. The constructor adds a FlagTest on
 * blackThreadWorld when the hierarchy depends on that flag. A failing test then hides the icon and
 * also removes it from the count.
 */
using UnityEngine;
using static Meltavio.CompletionistMap.Serialized;

namespace Meltavio.CompletionistMap.MapIcon;

public class GeoRockIcon : IMapIcon, IHaveHierarchy
{
  public Serialized.Hierarchy Hierarchy { get; }
  public List<Serialized.FsmFlag> Flags { get; }
  
  public string Id { get; }
  public string Details { get; }
  public string Localized { get; }
  readonly int CountToReach;
  public List<FlagTest> HideTests = new();
  public bool HidesSelf // Wether to hide the icon.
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
  public bool ChecksSelfEnabled { get; }
  public IMapFilter Filter { get; }
  private static ColorCarrier _carrier = new();

  private bool _hiddenFromCount;
  public bool HiddenFromCount
  {
    get
    {
      foreach (var test in HideTests)
      {
        if (!test.OkayToCount()) return true;
      }
      // A failing flag test overrides the stored value; otherwise the value last set is returned.
      return _hiddenFromCount;
    }
    set => _hiddenFromCount = value;
  }

  // Complete == not (is looted)
  // Looted == hitsLeft is <= 0
  private string _rockId;
  private string _rockSceneName;
  private int _rockHits;

  /// <summary>
  /// Specific geo rocks that are destroyable only in the past still refer to the correct scene! 
  /// </summary>
  public bool CoordinateIsCleared()
  {
    // A missing save entry counts as not cleared. A stored hit count of 0 or below counts as
    // cleared, so 3 is not cleared and 0 is.
    return SceneData.instance.geoRocks.TryGetValue(_rockSceneName, _rockId, out var rockData) && !(rockData.Value > 0);
  }
  public bool HasReasonToHide() => false;

  public List<IMapIcon> RelevantParents { get; set; }
  public string CountKey { get; set; }

  public void Stylize(GameObject marker, SpriteRenderer renderer)
  {
    _carrier.Clear();
    Filter.Style(marker, _carrier);
    renderer.color = _carrier.color;
    renderer.transform.localScale = Vector3.one * _carrier.localScale;
    if (_carrier.sprite)
      renderer.sprite = _carrier.sprite;
  }

  public GeoRockIcon(Serialized.GeoRockData cache)
  {
    Hierarchy = cache.Hierarchy;
    Flags = new List<FsmFlag>();
    Id = "Geo Rock";
    Details = cache.Hierarchy.Transforms[0].Controls.Name;
    Filter = MapFilters.Geo;
    _rockId = cache.id;
    _rockSceneName = cache.sceneName;
    _rockHits = cache.hitsLeft;
    var test = new FlagTest(cache.Hierarchy, "blackThreadWorld");
    // Only tests that depend on the flag are kept, so an empty list means the icon always shows.
    if (test.DependentOnFlag)
      HideTests.Add(test);
  }

  public bool FastScanWhetherCoordinateIsComplete()
  {
    var rock = GameObject.Find(Details);
    return rock && rock.TryGetComponent<GeoRock>(out var gr) && !(gr.hitsInt.Value > 0);
  }
}
