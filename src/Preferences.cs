namespace Meltavio.CompletionistMap.Preferences;

/// <summary>
/// When an area's icons show: once the scene is visited, once it is mapped, or always.
/// </summary>
public enum AreaDisplayTimingPreference
{
    Sketched,
    Mapped,
    Always
}

/// <summary>
/// Only CurrentArea restricts icons to the scene the hero is in.
/// </summary>
public enum AreaDisplayLimitationPreference
{
    All,
    CurrentArea,
    Unlimited
}

/// <summary>
/// Incomplete keeps an entry until its kill count is reached.
/// </summary>
public enum JournalEntryDisplayPreference
{
    Undiscovered,
    Off,
    Incomplete
}

public enum JournalCountingMode
{
    Everything,
    OnlyAchievementJournalEntries
}
