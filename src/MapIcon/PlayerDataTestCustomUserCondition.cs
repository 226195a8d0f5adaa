/*
 * Met when the serialized player-data test's fulfilled state equals the expected value, so passing
 * false inverts the test.
 */
using static Meltavio.CompletionistMap.Serialized;
namespace Meltavio.CompletionistMap.MapIcon;

public class PlayerDataTestCustomUserCondition: ICustomUserCondition
{
  private Serialized.PlayerDataTest _data;
  private bool _shouldBe;
  public PlayerDataTestCustomUserCondition(Serialized.PlayerDataTest data, bool shouldBe)
  {
    _shouldBe = shouldBe;
    _data = data;
  }
    
  public bool IsMet => _data.IsFulfilled == _shouldBe;
}
