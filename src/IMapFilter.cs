using UnityEngine;

namespace Meltavio.CompletionistMap;

/// <summary>
/// Puts a marker's look into the carrier.
/// </summary>
public delegate void Stylizer(GameObject marker, ColorCarrier carrier);

public delegate (int cleared, int total) FilterCountingFunction();

/// <summary>
/// A category of markers: one toggle, one panel row and one count. NameKey is the config key.
/// </summary>
public interface IMapFilter
{
    string NameKey { get; }
    Stylizer Style { get; }
    bool OverridesTexture { get; }
    FilterCountingFunction CustomCounting { get; }
    string DisplayNameSingle { get; }
    string DisplayNameCategory { get; }
}
