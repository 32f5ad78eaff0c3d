using System;
using System.Collections.Generic;

/// <summary>The rewards of a treasure level (gid): up to five reward types with amounts.</summary>
[Serializable]
public class TreasureRewardsInfo
{
    public int gid;
    public int reward_1;
    public int reward_1_num;
    public int reward_2;
    public int reward_2_num;
    public int reward_3;
    public int reward_3_num;
    public int reward_4;
    public int reward_4_num;
    public int reward_5;
    public int reward_5_num;
}

/// <summary>One reward received: its type and amount (as text).</summary>
[Serializable]
public class TreasureRewardInfo
{
    public int reward_type;
    public string reward_value;
}

/// <summary>Rewards received for clearing treasure level 5 or 10.</summary>
[Serializable]
public class TreasureResult_Json
{
    public List<TreasureRewardInfo> rewardInfo = new List<TreasureRewardInfo>();
}

/// <summary>A treasure level as served by the server.</summary>
[Serializable]
public class tBoxGameInfo_Json
{
    public int gid;
    public string block_data;
    public string block_cover_data;
    public string drop_block_data;
    public string goal_data;
    public int moves;
    public int game_mode;
    public string drop_rate;
    public int star_point;
    public int is_drop;
}

/// <summary>Reply of get_tbox_info: the open treasure box, its levels and rewards.</summary>
[Serializable]
public class TreasureCheckInfo
{
    public int tboxID;
    public int game_level_tbox = 1;
    public int remain_time;
    public List<tBoxGameInfo_Json> tbox_level_list = new List<tBoxGameInfo_Json>();
    public List<TreasureRewardsInfo> tbox_reward_list = new List<TreasureRewardsInfo>();
}
