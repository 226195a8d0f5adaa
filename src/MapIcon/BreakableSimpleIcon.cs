/*
 * Shows a breakable object as a map marker under the geo filter, and reports whether it has been
 * broken. CoordinateIsCleared reads the saved persistent bool, keyed by the hierarchy's clean
 * scene path and the first transform's control name. FastScanWhetherCoordinateIsComplete finds the
 * live object by that same name and checks its Breakable component.
 */
using static Meltavio.CompletionistMap.Serialized;
using UnityEngine;

namespace Meltavio.CompletionistMap.MapIcon;

public class BreakableSimpleIcon:IMapIcon,IHaveHierarchy
{
  public Hierarchy Hierarchy { get; }
  public List<FsmFlag> Flags { get; }
  
  public string Id { get; }
  public string Details { get; }
  public string Localized { get; }
  public bool HidesSelf { get; }
  public bool ChecksSelfEnabled { get; }
  public IMapFilter Filter { get; }

  /// <summary>
  /// Every instance shares this carrier, and Stylize clears it before each use, so two Stylize
  /// calls must not run at the same time.
  /// </summary>
  private static readonly ColorCarrier _carrier = new();

  public bool HiddenFromCount { get; set; }

  public bool CoordinateIsCleared()
  {
    return SceneData.instance.persistentBools.TryGetValue(
      Hierarchy.CleanScenePath,
      Hierarchy.Transforms[0].Controls.Name,
      out var pibd
    ) && pibd.Value;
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
  
  public BreakableSimpleIcon(BreakableMiscData cache)
  {
    Hierarchy = cache.Hierarchy;
    Flags = new List<FsmFlag>();
    RelevantParents = new List<IMapIcon>();
    Id = "Breakable Misc";
    // Details is also the GameObject name that the fast scan searches for, so it has to match the
    // object's name in the scene.
    Details = cache.Hierarchy.Transforms[0].Controls.Name;
    Filter = MapFilters.Geo;
  }
  
  public bool FastScanWhetherCoordinateIsComplete()
  {
    var obj = GameObject.Find(Details);
    return obj && obj.TryGetComponent<Breakable>(out var breakable) && breakable.IsBroken;
  }
}
