using System;
using System.Collections.Generic;

/// <summary>A daily quest: goal, progress and reward.</summary>
[Serializable]
public class QuestInfo_Json
{
    public string qid;
    public int q_type;
    public string q_goal;
    public int q_goal_num;
    public int process_value;
    public int q_reward_1_num;
}

/// <summary>Progress toward the extra reward given after every three claimed quests.</summary>
[Serializable]
public class QuestExtraInfo_Json
{
    public int extraGoalProcess;
}

/// <summary>Reply entry of quest_process: the quest list and the extra progress.</summary>
[Serializable]
public class QuestResult_Json
{
    public List<QuestInfo_Json> result = new List<QuestInfo_Json>();
    public QuestExtraInfo_Json extra;
}

/// <summary>Result of quest_extra_claim.</summary>
[Serializable]
public class ExtraQuestResult_Json
{
    public int reward_1;
    public int reward_1_num;
    public int extraGoalProcess;
}
