
/*
 * Met when a serialized quest test's fulfilled state equals the expected value; passing false
 * inverts it.
 */
namespace Meltavio.CompletionistMap.MapIcon;

public class QuestTestCustomUserCondition: ICustomUserCondition
{
  private Serialized.QuestTestData _data;
  private bool _shouldBe;
  public QuestTestCustomUserCondition(Serialized.QuestTestData data, bool shouldBe)
  {
    _shouldBe = shouldBe;
    _data = data;
  }
    
  public bool IsMet => _data.IsFulfilled == _shouldBe;
}
