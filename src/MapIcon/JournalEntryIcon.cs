/*
 * Puts an enemy journal entry on the map. It is built from journal-entry data or from a maggot
 * region, and finds the game's EnemyJournalRecord whose name equals Id. The loaded record supplies
 * the localized name, the icon sprite and the kill counts. Without the record, the icon falls back
 * to the stored text and yellow colouring, and it never clears. Visibility and counting share two
 * rules: permadeath-only entries are hidden outside permadeath mode, and an optional hide
 * condition, set for maggot regions, hides the icon when met.
 */
using System.Linq;

namespace Meltavio.CompletionistMap.MapIcon;
using UnityEngine;
using Hierarchy = Serialized.Hierarchy;
using static Mod;

public class JournalEntryIcon : IMapIcon, IHaveHierarchy
{
  private EnemyJournalRecord         _journalEntry;
  private bool _hiddenFromCountAlways;
  private string _localized;
  private ICustomUserCondition _hideCondition;
    
  // IMapIcon interface
  public List<Serialized.FsmFlag> Flags { get; } = new();
  public Serialized.Hierarchy Hierarchy { get; }
  public string Id { get; }
  public string Details { get; }
  public string Localized
  {
    get => _journalEntry ? TeamCherry.Localization.Language.Get(_journalEntry.DisplayName.Key, _journalEntry.DisplayName.Sheet) : _localized;
    private set => _localized = value;
  }
  public bool HidesSelf {
    get
    {
      if (_journalEntry && _journalEntry.requiredType == EnemyJournalRecord.RequiredTypes.PermaDeath && PlayerData.instance.permadeathMode != GlobalEnums.PermadeathModes.On)
        return true;
      if (_hideCondition?.IsMet == true) return true;
      return false;
    }
  } 

  public bool ChecksSelfEnabled { get; }
  public IMapFilter Filter => MapFilters.Journal;

  public bool HiddenFromCount {
    get
    {
      if (_journalEntry && _journalEntry.requiredType == EnemyJournalRecord.RequiredTypes.PermaDeath &&
          PlayerData.instance.permadeathMode != GlobalEnums.PermadeathModes.On)
        return true;
      // When only achievement entries are counted, a loaded record that isn't required for
      // completion drops out of the count.
      if (ModOptions.JournalEntryCompletionMode.Value ==
          Preferences.JournalCountingMode.OnlyAchievementJournalEntries &&
          _journalEntry && !_journalEntry.IsRequiredForCompletion)
        return true;
      if (_hideCondition?.IsMet == true) return true;
      return _hiddenFromCountAlways;
    }
    set => _hiddenFromCountAlways = value;
  }
  public string CountKey { get; set; }
  public List<IMapIcon> RelevantParents { get; set; } = new();

  public JournalEntryIcon(Serialized.JournalEntryData entry)
  {
    Id = entry.JournalKey;
    Hierarchy = entry.Hierarchy;
    TryLoadingJournalEntry();
    CountKey = Id;
  }
  public JournalEntryIcon(Serialized.MaggotRegionData maggot)
  {
    Id = maggot.entryName;
    Hierarchy = maggot.Hierarchy;
    TryLoadingJournalEntry();
    CountKey = Id;
    // The maggot area check is skipped only when the region is overridden with a true value.
    if (!maggot.overridden || !maggot.overriddenValue)
      _hideCondition = new MaggotHideCheck(maggot.areaBits,maggot.Hierarchy.CleanScenePath);
  }
  private void TryLoadingJournalEntry()
  {
    // Stylize calls this again, so a record that wasn't available at construction can still be
    // found later.
    if (_journalEntry) return;
    _journalEntry = EnemyJournalManager.Instance.recordList.FirstOrDefault((x) => x.name == Id);
  }
  public bool CoordinateIsCleared()
  {
    if (!_journalEntry) return false;
    var displayMode = ModOptions.JournalEntryDisplayMode.Value;
    // With display turned off, every entry counts as cleared, so all journal markers are treated
    // as done.
    if (displayMode == Preferences.JournalEntryDisplayPreference.Off) return true;
    var compareMode = EnemyJournalManager.CheckTypes.KillCount;
    // Undiscovered mode clears an entry as soon as it is visible. Otherwise kills are compared, so
    // 3 kills out of 5 required is not cleared.
    if (displayMode == Preferences.JournalEntryDisplayPreference.Undiscovered)
      compareMode = EnemyJournalManager.CheckTypes.Visible;
    bool cleared = compareMode switch
      {
        EnemyJournalManager.CheckTypes.Visible   => _journalEntry.IsVisible,
        EnemyJournalManager.CheckTypes.KillCount => _journalEntry.KillCount >= _journalEntry.KillsRequired,
        EnemyJournalManager.CheckTypes.Completed => _journalEntry.IsRequiredForCompletion || _journalEntry.IsVisible,
        _ => false
      };
    return cleared;
  }
  public bool HasReasonToHide() => false;
  public void Stylize(GameObject marker, SpriteRenderer renderer)
  {
    TryLoadingJournalEntry();
    renderer.color = Color.yellow;
    // The marker shrinks only when the record has a sprite.
    if (_journalEntry)
    {
      var sprite = _journalEntry.IconSprite;
      if (sprite)
      {
        renderer.sprite = sprite;
        renderer.color = Color.white;
        // This multiplies the marker's current scale, so each call shrinks it by another factor of
        // ten.
        marker.transform.localScale *= 0.1f;
      }
    }
  }
  public bool FastScanWhetherCoordinateIsComplete()
  {
    // Always reports incomplete; completion for journal icons comes only from CoordinateIsCleared.
    return false;
  }
}
