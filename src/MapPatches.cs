namespace Meltavio.CompletionistMap;

public static class MapPatches
{
    /// <summary>
    /// The zone shown in the quick map; null when the full map or no map is shown.
    /// </summary>
    public static GlobalEnums.MapZone? LatestDisplayedMapZone;

    /// <summary>
    /// Hover labels are drawn only while this is true.
    /// </summary>
    public static bool CanShowCursor = true;
}
