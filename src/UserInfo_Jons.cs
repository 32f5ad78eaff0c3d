using System;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// The player's (or a friend's) profile as the server sends it, with the owned items. Coin and
/// item counts also live in reactive properties that the UI watches.
/// </summary>
[Serializable]
public class UserInfo_Jons
{
    public string ca_uid;
    public string fb_uid;
    public string name;
    public string fname;
    public string fb_imgsrc;
    public int game_level = 1;
    public int game_level_tbox = 1;
    public int star_point;
    public int gold_star_point;
    public int crystal_star_point;
    public int coin;
    public int life;
    public int league_type;
    public int league_honor_point;
    public int leagueRank;
    public int pay_count;
    public int pay_price;
    public int reg_since_ago;
    public int life_once_received;
    public int move_once_received;
    public string vip_grade;
    public List<MyItem_Json> myItemList = new List<MyItem_Json>();
    public List<UserInfo_Jons> friends = new List<UserInfo_Jons>();

    [NonSerialized]
    public ReactiveProperty<int> updateCoin = new ReactiveProperty<int>(0);

    public bool IsVIP()
    {
        return !string.IsNullOrEmpty(vip_grade) && vip_grade != "0";
    }
}

/// <summary>One owned item: iid and count; updateCount tells the item buttons of changes.</summary>
[Serializable]
public class MyItem_Json
{
    public int iid;
    public int item_cnt;

    [NonSerialized]
    public ReactiveProperty<int> updateCount = new ReactiveProperty<int>(0);
}

/// <summary>A league member or ranked player.</summary>
[Serializable]
public class UserInfo
{
    public string ca_uid;
    public string fb_uid;
    public string name;
    public string fname;
    public string fbImgsrc;
    public int gameLevel;
    public int starPoint;
    public int goldPoint;
    public int coin;
    public int honor_point;
    public int leagueRank;
    public int sendAbleTime;
}
