/*
 * Works out whether an object depends on a player-data bool by looking for a PlayerDataTest on
 * that field whose SetOn or SetOff target is another transform in the same hierarchy. The first
 * matching test decides: a SetOn match requires the flag to be true, and a SetOff match requires
 * it to be false. If nothing matches, DependentOnFlag stays false and both checks pass.
 */
using System.Linq;
using static Meltavio.CompletionistMap.Serialized;

namespace Meltavio.CompletionistMap.MapIcon;

public class FlagTest
{
  public bool DependentOnFlag;
  public bool FlagNeedsToBe;
  private string _flagName;

  public FlagTest(Hierarchy hierarchy,string flagName)
  {
    _flagName = flagName;
    foreach (var control in hierarchy.Transforms)
    {
      foreach (var entry in control.Controls.PlayerDataTests)
      {
        if (entry.FieldName != flagName) continue;
        if (hierarchy.Transforms.FirstOrDefault((x) => x.Controls.Name == entry.SetOn) is not null)
        {
          DependentOnFlag = true;
          FlagNeedsToBe = true;
          return;
        }else if (hierarchy.Transforms.FirstOrDefault((x) => x.Controls.Name == entry.SetOff) is not null)
        {
          DependentOnFlag = true;
          FlagNeedsToBe = false;
          return;
        }
      }
    }
  }

  public bool OkayToShow()
  {
    if (!DependentOnFlag) return true;
    return PlayerData.instance.GetBool(_flagName) == FlagNeedsToBe;
  }

  public bool OkayToCount()
  {
    if (!DependentOnFlag) return true;
    return PlayerData.instance.GetBool(_flagName) == FlagNeedsToBe;
  }
}
