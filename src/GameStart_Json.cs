using System;
using System.Collections.Generic;

/// <summary>Reply entry of game_start: the level to play and the move handle.</summary>
[Serializable]
public class GameStart_Json
{
    public bool success;
    public LevelData gameInfo;
    public int move_handle;
}

/// <summary>Reply entry of game_start_tbox.</summary>
[Serializable]
public class GameStartTbox_Json
{
    public bool success;
    public tBoxGameInfo_Json gameInfo;
}

/// <summary>The server's one-clear streak after game_end.</summary>
[Serializable]
public class JsonOneClearResult
{
    public int step;
    public bool is_available = true;
}

/// <summary>The player's best result on a level (gid) and the friends ranked there.</summary>
[Serializable]
public class GameRank_Json
{
    public int gid;
    public string best_score = "0";
    public int star_point;
    public List<string> ranking = new List<string>();
}

/// <summary>League honor points by clear type (0 failed, 1 to 3 cleared with that many stars).</summary>
[Serializable]
public class LeagueHonorInfo_Json
{
    public int clear_type;
    public int honor_point;
}

/// <summary>A tutorial step of a level (location 0 in-game, 2 level info popup).</summary>
[Serializable]
public class TutorialInfo_Json
{
    public int gid;
    public int order;
    public int location;
    public int item_id;
    public int start_delay;
    public int character_index;
    public int text_location;
    public int is_action;
    public string text_key;
    public string finger_position;
    public string arrow_position;
    public string coordination;
    public string touch_position;
}

/// <summary>A notice with an image and up to three rewards.</summary>
[Serializable]
public class NoticeInfo_Json
{
    public int nid;
    public string desc_img_src;
    public int reward_1;
    public int reward_1_num;
    public int reward_2;
    public int reward_2_num;
    public int reward_3;
    public int reward_3_num;
}

/// <summary>Reply of set_claim_hwshare.</summary>
[Serializable]
public class ClaimHardwareShare
{
    public bool success;
    public int status_code;
}

/// <summary>Reward for a player coming back after seven days or more.</summary>
[Serializable]
public class WelcomebackRewardInfo
{
    public int reward_1;
    public int reward_1_num;
}

public static class Network_Define
{
    public static class STATE_MEDAL_BUFF
    {
        public const int OFF = 0;
        public const int ON = 1;
    }
}

/// <summary>Where shops were opened from, for statistics.</summary>
public static class STATISTICS
{
    public static class SHOP
    {
        public static class SCENE
        {
            public const int MAIN_LIFE = 2;
            public const int INGAME_LIFE = 3;
        }

        public static class LOCATION
        {
            public const int LIFE_SHOP = 4;
        }
    }
}
