using UnityEngine;

namespace Meltavio.CompletionistMap.MapIcon;

public interface IHaveHierarchy
{
    Serialized.Hierarchy Hierarchy { get; }
}

/// <summary>
/// One marker on the map. Icons are compared by reference, so each instance is its own marker.
/// </summary>
public interface IMapIcon : IHaveHierarchy
{
    string Id { get; }
    string Details { get; }
    string Localized { get; }
    bool HidesSelf { get; }
    bool ChecksSelfEnabled { get; }
    IMapFilter Filter { get; }
    bool HiddenFromCount { get; set; }
    List<Serialized.FsmFlag> Flags { get; }
    List<IMapIcon> RelevantParents { get; set; }
    string CountKey { get; set; }

    bool CoordinateIsCleared();
    bool HasReasonToHide();
    bool FastScanWhetherCoordinateIsComplete();
    void Stylize(GameObject marker, SpriteRenderer renderer);
}
