// Stand-in for the game's server: the one player's state it keeps, saved as server_state.json.
using System;
using System.Collections.Generic;

namespace GameServerStandIn
{
    /// <summary>Best result of one level.</summary>
    public class LevelProgress
    {
        public int star;
        public int score;
        public int play;
        public int clear;
        public int fail;
    }

    /// <summary>One daily quest.</summary>
    public class Quest
    {
        public string qid;
        public int q_type;
        public string q_goal;
        public int q_goal_num;
        public int process_value;
        public int q_reward_1;
        public int q_reward_1_num;
    }

    /// <summary>A message in the inbox (a friend's life or move gift).</summary>
    public class Message
    {
        public int mid;
        public string type; // "life" or "move"
        public int message_type => type == "life" ? 1 : 2; // as the game reads it: 1 a life, 2 moves
        public string fb_uid;
        public string name;
        public long time;
    }

    public class PlayerState
    {
        public string ca_uid;
        public string fb_uid = "";
        public string name = "Guest";
        public string fname = "Guest";
        public string fb_imgsrc = "";
        public int game_level = 1;
        public int game_level_tbox = 1;
        public int tbox_id = 1;
        public int coin = 500;
        public int league_honor_point;
        public int pay_count;
        public int pay_price;
        public int life = 5;
        public long life_at;            // unix time the next life started charging
        public long free_life_until;    // unlimited lives until this unix time
        public Dictionary<int, long> buffs = new Dictionary<int, long>(); // reward id -> until
        public Dictionary<int, int> items = new Dictionary<int, int>();
        public Dictionary<int, LevelProgress> levels = new Dictionary<int, LevelProgress>();
        public Dictionary<int, int> tutorial_flags = new Dictionary<int, int>();
        public string ad_day = "";
        public Dictionary<string, int> ad_used = new Dictionary<string, int>();
        public int ad_log;
        public List<Quest> quests = new List<Quest>();
        public int quest_seq;
        public int quest_extra;
        public int gacha_paid;
        public long gacha_free_at;      // unix time the free draw is available
        public int gacha_seq;
        public List<Message> messages = new List<Message>();
        public int message_seq;
        public int sent_life, sent_move;
        public List<int> notices_read = new List<int>();
        public List<int> packages_claimed = new List<int>();
        public List<string> hashes = new List<string>();
        public long welcomeback_at;     // unix time a welcome-back reward became due, 0 = none
        public string share_day = "";
        public int life_once_received, move_once_received;
        public int coppa_year, coppa_month, gdpr_status;
        public long reg_time, last_login;
        public int success_count, fail_count;
    }
}
