/*
 * Met when the permadeath mode in the player data equals the mode passed to the constructor.
 */
using static Meltavio.CompletionistMap.Serialized;

namespace Meltavio.CompletionistMap.MapIcon;


public class PlayerDataPermadeathUserCondition: ICustomUserCondition
{
  private GlobalEnums.PermadeathModes _shouldBe;
  public PlayerDataPermadeathUserCondition(GlobalEnums.PermadeathModes shouldBe)
  {
    _shouldBe = shouldBe;
  }

  public bool IsMet
  {
    get => PlayerData.instance.permadeathMode == _shouldBe;
  }
}
