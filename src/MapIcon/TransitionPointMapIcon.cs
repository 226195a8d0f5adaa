namespace Meltavio.CompletionistMap.MapIcon;

/// <summary>
/// A transition point, with every transition that leads out of its own scene.
/// </summary>
public class TransitionPointMapIcon(Serialized.TransitionPointData transition, List<Serialized.TransitionPointData> outgoingTransitions)
{
    public Serialized.TransitionPointData Transition { get; } = transition;
    public List<Serialized.TransitionPointData> OutgoingTransitions { get; } = outgoingTransitions;
}
