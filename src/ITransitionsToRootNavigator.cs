namespace Meltavio.CompletionistMap;

public interface ITransitionsToRootNavigator
{
    /// <summary>
    /// Gives the transition one step from currentScene towards the root scene; false when there is
    /// none.
    /// </summary>
    bool TryGetOnePointCloserToRoot(string currentScene, out Serialized.TransitionPointData oneCloserToRoot, out int jumpsDistanceFromRoot);
}
