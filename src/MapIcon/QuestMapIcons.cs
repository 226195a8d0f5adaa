using System.Linq;

namespace Meltavio.CompletionistMap.MapIcon;

public static class QuestMapIcons
{
    /// <summary>
    /// One icon per quest action that is not a reward (rewards become item icons in ModMapData),
    /// skipping actions without a quest and quests that get no entry.
    /// </summary>
    public static List<IMapIcon> ProcessAll(List<Serialized.QuestActionData> questActions)
    {
        return questActions
            .Where(x => !x.ActionName.Contains("QuestReward") && !string.IsNullOrEmpty(x.QuestObjectId) && Utils.IsQuestOkayToMakeAnEntryFor(x.QuestObjectId))
            .Select(x => new QuestMapIcon(x))
            .ToList<IMapIcon>();
    }
}
