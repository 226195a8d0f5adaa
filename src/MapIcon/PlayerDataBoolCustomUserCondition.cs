/*
 * Met when a named player-data bool equals the expected value, which defaults to true. It is never
 * met before player data exists.
 */
using static Meltavio.CompletionistMap.Serialized;

namespace Meltavio.CompletionistMap.MapIcon;


public class PlayerDataBoolCustomUserCondition: ICustomUserCondition
{
  private string _key;
  private bool _shouldBe;
  public PlayerDataBoolCustomUserCondition(string key,bool shouldBe = true)
  {
    _shouldBe = shouldBe;
    _key = key;
  }

  public bool IsMet
  {
    get
    {
      if (!PlayerData.HasInstance)
        return false;
      return PlayerData.instance.GetBool(_key) == _shouldBe;
    }
  }
}
