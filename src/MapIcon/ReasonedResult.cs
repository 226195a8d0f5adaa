namespace Meltavio.CompletionistMap.MapIcon;

/// <summary>
/// A check's outcome with the reason that decided it.
/// </summary>
public class ReasonedResult(bool passes, string reason)
{
    public bool Passes { get; } = passes;
    public string Reason { get; } = reason;
}
