using System;

/// <summary>The Amazon challenge event and the moments it rewards.</summary>
public class AWSChallenge
{
    public enum MOMENT_TYPE
    {
        level30,
        level150,
        treasure5,
    }

    public static int GroupID = 0;
}

[Serializable]
public class ResultAmazonChallengeInfo
{
    public int remain_time;
    public bool is_reward_level30;
    public bool is_reward_level100;
    public bool is_reward_treasurehunt;
}

[Serializable]
public class ResultAmazonProductRemainInfo
{
    public int level30_remain;
    public int level100_remain;
    public int treasurehunt_remain;
}

[Serializable]
public class ResultAmazonRewardInfo
{
    public string reward_notification_url;
}
