
/*
 * Met when the saved persistent bool for this scene and object name exists and is true. A missing
 * entry counts as not met.
 */
namespace Meltavio.CompletionistMap.MapIcon;

public class SceneDataCustomCondition: ICustomUserCondition
{
  private string _objectName;
  private string _sceneName;
  public SceneDataCustomCondition(string sceneName,string objectName)
  {
    _sceneName = sceneName;
    _objectName = objectName;
  }

  public bool IsMet
  {
    get
    {
      if (SceneData.instance.persistentBools.TryGetValue(_sceneName,_objectName,out var psbd) && psbd.Value)
        return true;
      return false;
    }
  } 
}
