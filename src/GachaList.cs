using System;
using System.Collections.Generic;

public enum GachaType
{
    FREE_GACHA = 0,
    PAY_GACHA = 1,
}

/// <summary>A prize shown in a gacha machine (machine 1 free, 2 coin; tag 1 shown).</summary>
[Serializable]
public class GachaItem_Json
{
    public int machine_type;
    public int tag;
    public int reward_1;
    public int reward_1_num;
}

/// <summary>Reply of get_spec_gacha: the prizes of both machines.</summary>
[Serializable]
public class GachaList
{
    public List<GachaItem_Json> result = new List<GachaItem_Json>();
}

/// <summary>One prize won.</summary>
[Serializable]
public class GachRewardList
{
    public int mid;
    public int reward_id;
    public int reward_num;
}

/// <summary>Reply of set_gacha: the prizes won and the new draw state.</summary>
[Serializable]
public class GachRewardAllList
{
    public int gacha_remain_time;
    public int sale_pay_gacha;
    public int paid_gacha_count;
    public List<GachRewardList> reward = new List<GachRewardList>();
}

/// <summary>Costume prizes of the gacha.</summary>
[Serializable]
public class CostumeInfo
{
    public List<GachRewardList> result = new List<GachRewardList>();
}
