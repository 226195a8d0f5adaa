// Stand-in for the game: quests and the quest manager.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuestManager
{
    public static QuestManager instance;
    public NamedList<BasicQuestBase> masterList = new();
}

public class BasicQuestBase : ScriptableObject
{
}

/// <summary>A quest with state flags, a reward item (by name) and targets (item name, count needed, progress).</summary>
public class FullQuestBase : BasicQuestBase
{
    public class Target
    {
        public string counterName;
        public int count = 1;
        public int progress;

        public SavedItem Counter => SavedItem.Find(counterName);
    }

    public string rewardName;
    public bool available, accepted, completed, everCompleted;
    public List<Target> targets = new();

    public SavedItem rewardItem => SavedItem.Find(rewardName);
    public SavedItem RewardItem => rewardItem;

    public bool IsAvailable => available;
    public bool IsAccepted => accepted;
    public bool IsCompleted => completed;
    public bool WasEverCompleted => completed || everCompleted;
    public bool CanComplete => accepted && !completed && targets.All(t => t.progress >= t.count);
    public IEnumerable<int> Counters => targets.Select(t => t.progress);
}
