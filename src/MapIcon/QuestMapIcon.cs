using UnityEngine;

namespace Meltavio.CompletionistMap.MapIcon;

/// <summary>
/// Marks where a quest is taken up; cleared once the quest is completed. The quest is looked up
/// on use, since icons are built before the quest list may be ready.
/// </summary>
public class QuestMapIcon : IMapIcon
{
    public Serialized.Hierarchy Hierarchy { get; }
    public List<Serialized.FsmFlag> Flags { get; } = new();

    public string Id { get; }
    public string Details { get; }
    public string Localized => null;
    public bool HidesSelf => false;
    public bool ChecksSelfEnabled => false;
    public IMapFilter Filter => MapFilters.Quest;
    public bool HiddenFromCount { get; set; }
    public List<IMapIcon> RelevantParents { get; set; } = new();
    public string CountKey { get; set; }

    public string QuestId { get; }
    private static readonly ColorCarrier _carrier = new();

    public QuestMapIcon(Serialized.QuestActionData action)
    {
        Hierarchy = action.Hierarchy;
        Id = action.Id;
        QuestId = action.QuestObjectId;
        Details = $"Quest {QuestId}";
        // Several actions of one quest count as one.
        CountKey = QuestId;
    }

    private FullQuestBase FindQuest()
    {
        return QuestManager.instance.masterList.dictionary.TryGetValue(QuestId, out var quest) ? quest as FullQuestBase : null;
    }

    public bool CoordinateIsCleared()
    {
        var quest = FindQuest();
        return quest && quest.IsCompleted;
    }

    /// <summary>
    /// A quest the game does not know can never be taken up.
    /// </summary>
    public bool HasReasonToHide() => !FindQuest();

    public bool FastScanWhetherCoordinateIsComplete() => false;

    public void Stylize(GameObject marker, SpriteRenderer renderer)
    {
        _carrier.Clear();
        Filter.Style(marker, _carrier);
        renderer.color = _carrier.color;
        renderer.transform.localScale = Vector3.one * _carrier.localScale;
        if (_carrier.sprite)
            renderer.sprite = _carrier.sprite;
    }
}
