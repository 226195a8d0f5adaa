
/*
 * Met when the enemy journal record with this key has been seen in the journal. A key that isn't
 * in the record list counts as not met.
 */
namespace Meltavio.CompletionistMap.MapIcon;

public class GotJournalCustomUserCondition: ICustomUserCondition
{
  private string  _key;
  public GotJournalCustomUserCondition(string key)
  {
    _key = key;
  }

  public bool IsMet
  {
    get
    {
      if (EnemyJournalManager.Instance.recordList.dictionary.TryGetValue(_key, out var jr))
      {
        if (jr.SeenInJournal)
          return true;
      }
      return false;
    }
  }  
}
