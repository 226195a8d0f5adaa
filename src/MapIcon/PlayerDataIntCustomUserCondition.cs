/*
 * Met when a named player-data int reaches the threshold, so 4 meets a threshold of 3. It is false
 * while no player data exists.
 */
using static Meltavio.CompletionistMap.Serialized;

namespace Meltavio.CompletionistMap.MapIcon;


public class PlayerDataIntCustomUserCondition: ICustomUserCondition
{
  private string _key;
  private int _shouldBe;
  public PlayerDataIntCustomUserCondition(string key,int shouldBe)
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
      return PlayerData.instance.GetInt(_key) >= _shouldBe;
    }
  }
}
