
/*
 * Met once the given tool item counts as complete under PersistentBoolItemMapIcon. If the item
 * object has been destroyed, it logs the name stored at construction and reports met.
 */
namespace Meltavio.CompletionistMap.MapIcon;

public class GotItemCustomUserCondition: ICustomUserCondition
{
  private ToolItem _item;
  private string _savedItemName;
  public GotItemCustomUserCondition(ToolItem item)
  {
    _item = item;
    _savedItemName = item.name;
  }

  public bool IsMet
  {
    get
    {
      if (!_item)
      {
        Mod.Log.LogWarning("custom user condition - item got unloaded! "+_savedItemName);
        return true;
      }
      return PersistentBoolItemMapIcon.ItemConsideredComplete(_item);
    }
  } 
}
