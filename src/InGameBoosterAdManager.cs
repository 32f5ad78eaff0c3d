using UnityEngine;

/// <summary>
/// 인게임 시작 슬라이드의 광고/코인 부스터. 해금 레벨부터 PLAY_INTERVAL 판마다 권하고, 광고는 하루 횟수만큼 볼 수 있다.
/// 부스터 ID: 0 Move3, 1 Boomerang, 2 rocket, 3 TNT, 4 Move1.
/// </summary>
public class InGameBoosterAdManager
{
	private const int UNLOCK_LEVEL = 10;
	private const int PLAY_INTERVAL = 3;
	private const int DAILY_AD_COUNT = 5;
	private const int BOOSTER_COUNT = 5;
	private const string PP_REMAIN_AD = "INGAME_BOOSTER_AD_REMAIN";
	private const string PP_REMAIN_AD_DAY = "INGAME_BOOSTER_AD_DAY";

	public int coinPrice = 100;

	private int playCount = 0;

	public int EarnedBoosterID { get; private set; }

	public InGameBoosterAdManager()
	{
		EarnedBoosterID = -1;
	}

	public int RemainAdCount
	{
		get
		{
			string today = System.DateTime.Now.ToString("yyyyMMdd");
			if (PlayerPrefs.GetString(PP_REMAIN_AD_DAY, string.Empty) != today)
			{
				PlayerPrefs.SetString(PP_REMAIN_AD_DAY, today);
				PlayerPrefs.SetInt(PP_REMAIN_AD, DAILY_AD_COUNT);
			}
			return PlayerPrefs.GetInt(PP_REMAIN_AD, DAILY_AD_COUNT);
		}
	}

	public void DecreaseRemainAdCount()
	{
		PlayerPrefs.SetInt(PP_REMAIN_AD, Mathf.Max(0, RemainAdCount - 1));
	}

	/// <summary>판마다 불린다: 해금 레벨 이상에서 PLAY_INTERVAL 판이 쌓였으면 권한다</summary>
	public bool IsBoosterAvailable(int level)
	{
		if (level < UNLOCK_LEVEL)
			return false;
		playCount++;
		return playCount >= PLAY_INTERVAL;
	}

	public void ResetPlayCount()
	{
		playCount = 0;
	}

	public int GetRandomBooster()
	{
		EarnedBoosterID = Random.Range(0, BOOSTER_COUNT);
		return EarnedBoosterID;
	}

	public void ClearBooster()
	{
		EarnedBoosterID = -1;
	}

	/// <summary>받은 부스터를 이번 판에 준다: 이동 수는 바로 더하고, 블록은 시작 아이템으로 놓인다 (부메랑 블록은 없어 UFO)</summary>
	public void ApplyBooster()
	{
		switch (EarnedBoosterID)
		{
			case 0: Singleton<IngameDataStorage>.Instance.moveCount.Value += 3; break;
			case 1: Singleton<HomeStoryGlobalDataStorage>.Instance.levelStartItems.Add(GameDefine.START_ITEM_UFO_IID); break;
			case 2: Singleton<HomeStoryGlobalDataStorage>.Instance.levelStartItems.Add(GameDefine.START_ITEM_ROCKET_IID); break;
			case 3: Singleton<HomeStoryGlobalDataStorage>.Instance.levelStartItems.Add(GameDefine.START_ITEM_TNT_IID); break;
			case 4: Singleton<IngameDataStorage>.Instance.moveCount.Value += 1; break;
		}
	}
}
