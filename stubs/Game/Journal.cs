// Stand-in for the game: enemies, the enemy journal and the localisation table.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TeamCherry.Localization
{
    public struct LocalisedString
    {
        public string Sheet;
        public string Key;
    }

    public static class Language
    {
        /// <summary>sheet → key → text.</summary>
        public static Dictionary<string, Dictionary<string, string>> Table = new();

        public static string Get(string key, string sheet) =>
            key != null && Table.TryGetValue(sheet ?? "", out var entries) && entries.TryGetValue(key, out var text) ? text : key;
    }
}

public class EnemyJournalManager : ManagerSingleton<EnemyJournalManager>
{
    public enum CheckTypes { Visible, KillCount, Completed }

    public NamedList<EnemyJournalRecord> recordList = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RecordKill(EnemyJournalRecord journalRecord, bool showPopup) => RecordKill(journalRecord, showPopup, true);

    /// <summary>Adds one kill to the record (no popup is drawn by the stand-in).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RecordKill(EnemyJournalRecord journalRecord, bool showPopup, bool forcePopup)
    {
        if (journalRecord) journalRecord.killCount++;
    }
}

/// <summary>An enemy: when it dies its kill is recorded in its journal record.</summary>
public class HealthManager : MonoBehaviour
{
    public EnemyJournalRecord journalRecord;

    public void Die()
    {
        EnemyJournalManager.RecordKill(journalRecord, true);
        Destroy(gameObject);
    }
}

public class EnemyJournalRecord : ScriptableObject
{
    public enum RequiredTypes { Required, NotRequired, PermaDeath }

    public TeamCherry.Localization.LocalisedString DisplayName;
    public RequiredTypes requiredType;
    public int killsRequired = 1;
    public int killCount;
    public bool SeenInJournal;

    Sprite _icon;

    public int KillCount => killCount;
    public int KillsRequired => killsRequired;
    public bool IsVisible => killCount > 0;
    public bool IsRequiredForCompletion => requiredType == RequiredTypes.Required ||
        (requiredType == RequiredTypes.PermaDeath && PlayerData.HasInstance && PlayerData.instance.permadeathMode == GlobalEnums.PermadeathModes.On);

    /// <summary>A blank placeholder icon, made on first use.</summary>
    public Sprite IconSprite => _icon ? _icon : _icon = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
}
