
/*
 * Hide condition for a maggot-region journal icon. It is met when no world map is available, or
 * when the bit for the scene's map zone is clear in the area mask; for example, zone 3 needs bit 3
 * set to stay visible.
 */
namespace Meltavio.CompletionistMap.MapIcon;

public class MaggotHideCheck: ICustomUserCondition
{
  private readonly long _areaBitMask;
  private readonly string _scenePath;

  public MaggotHideCheck(long areaBitMask,string scenePath)
  {
    _areaBitMask = areaBitMask;
    _scenePath = scenePath;
  }
  public bool IsMet
  {
    get
    {
      if (!Utils.TryGetMap(out GameMap worldMap))
        return true; // this hides the icon in main menu
      var currentMapZone = worldMap.GetMapZoneFromSceneName(_scenePath);
      if (!_areaBitMask.IsBitSet((int)currentMapZone))
        return true;
      return false;
    }
  }  
}
