/*
 * Offers a doubled quest reward in exchange for watching a rewarded ad. ShowPopup keeps the quest,
 * shows its first reward count next to twice that count and logs an ad impression. ShowAdButton
 * starts the ad and subscribes RewardVideoResult, which on success marks the reward as doubled and
 * closes. TweenCompClose then hands POPUP_STATE back to QuestPopup and calls GetMedal with that
 * mark, so closing without a finished ad passes false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

//퀘스트 다수 리워드 획득
public class QeustMoreRewardPopup : PopupSingleton<QeustMoreRewardPopup> 
{
	public GameObject Switch;
	public GameObject Main;
	public GameObject BlockerObject;
	private bool isTween;

	public Text originMedalText;
	public Text afterMedalText;

	/// <summary>
	/// Whether the ad finished; read in TweenCompClose.
	/// </summary>
	private bool isShowR;
	/// <summary>
	/// The quest being boosted. It is cleared on close, so an ad result that arrives later skips
	/// the quest logs.
	/// </summary>
	private QuestInfo_Json boostQuestInfo;

	protected QeustMoreRewardPopup() { }

	/// <summary>
	/// Debounce for ShowAdButton; cleared two seconds after an ad starts, whatever its result.
	/// </summary>
	private bool isShowAd;
	
	public void ShowPopup(QuestInfo_Json questInfo)
	{
		if (isTween)
			return;
		boostQuestInfo = questInfo;
		// Each open starts as not doubled.
		isShowR = false;
		// The inner blocker stays off during the open tween and turns on in TweenComp.
		BlockerObject.SetActive(false );
		POPUP_DEFINE.POPUP_STATE = 64;

		Singleton<Lobby>.Instance.PopupBlocker.SetActive(true );

		originMedalText.text = boostQuestInfo.q_reward_1_num.ToString();
		// Example: a q_reward_1_num of 15 shows 15 and 30.
		afterMedalText.text = (boostQuestInfo.q_reward_1_num * 2).ToString();

		isTween = true;
		Switch.SetActive(true);
        Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_QUEST_REWARD_MULTIPLE, GameConstant.ADActionType.IMPRESSION, Singleton<NetworkManager>.Instance.userInfo.game_level);
        GetComponent<PopupTween>().ShowPopup(TweenComp);
	}

	public void TweenComp()
	{
		BlockerObject.SetActive(true );
		isTween = false;
	}

	public void Close()
	{
		if (isTween)
			return;

		BlockerObject.SetActive(false);
		isTween = true;

		GetComponent<PopupTween>().ClosePopup(TweenCompClose);
	}

	public void TweenCompClose()
	{
		boostQuestInfo = null;
		isTween = false;
		Switch.SetActive(false);

		// Control returns to the quest popup state, and GetMedal gets true only after a finished
		// ad.
		POPUP_DEFINE.POPUP_STATE = QuestPopup.QUEST_POPUP;
        if (isShowR)
        {
            PopupSingleton<QuestPopup>.Instance.GetMedal(true);
        }
        else
        {
            PopupSingleton<QuestPopup>.Instance.GetMedal(false);
        }
	}


    public void ShowAdButton()
    {
		if (isShowAd)
			return;

		// With no ad loaded the tap does nothing and isShowAd stays unchanged.
		if (Singleton<AdManager>.Instance.IsAdLoaded())
		{
            var parms = new System.Collections.Generic.Dictionary<string, string> { { "ca_scene", "Quest Multiple Reward" } };
            Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_initiated", parms, true, true);


            // Subscribes before ShowAd so the result is caught; RewardVideoResult unsubscribes
            // itself.
            Singleton<AdManager>.Instance.OnAdResult += RewardVideoResult;
            Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_QUEST_REWARD_MULTIPLE, GameConstant.ADActionType.START, Singleton<NetworkManager>.Instance.userInfo.game_level);
			if (boostQuestInfo != null)
			{
				Singleton<FacebookManager>.Instance.SendAppEventQuestAdStarted(GameConstant.QuestADType.Quest_Reward_X2, boostQuestInfo.qid, boostQuestInfo.q_type, boostQuestInfo.q_goal);

				Singleton<NetworkManager>.Instance.SetAdLog(GameConstant.ADType.R_QUEST_REWARD_MULTIPLE, true, boostQuestInfo.qid, boostQuestInfo.q_type.ToString(), string.Empty);
			}
			isShowAd = true;
            Singleton<AdManager>.Instance.ShowAd();
			// Started by name; TweenComple only clears isShowAd after two seconds.
			StartCoroutine("TweenComple");
		}
    }

	IEnumerator TweenComple()
	{
		yield return new WaitForSeconds(2);

        isShowAd = false;
	}

	private void RewardVideoResult(bool result)
    {
        // Unsubscribing first means each ShowAd call delivers one result here.
        Singleton<AdManager>.Instance.OnAdResult -= RewardVideoResult;
        
        // Lobby music restarts after the ad on both outcomes.
        AudioManager.PlayBGM(SoundCommon.LOBBY_BGM, true);

        if (result)
        {
            var parms = new System.Collections.Generic.Dictionary<string, string> { { "ca_scene", "Quest Multiple Reward" } };
            Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_completed", parms, true, true);


            Singleton<NetworkManager>.Instance.ad_honor_double_available_cnt = 0;

            // 퀘스트 재화 2배 지급 광고 Finished 어펜드 이벤트
            if (boostQuestInfo != null)
            {
                Singleton<FacebookManager>.Instance.SendAppEventQuestAdFinished(GameConstant.QuestADType.Quest_Reward_X2, boostQuestInfo.qid, boostQuestInfo.q_type, boostQuestInfo.q_goal);

                Singleton<NetworkManager>.Instance.SetAdLog(GameConstant.ADType.R_QUEST_REWARD_MULTIPLE, false, boostQuestInfo.qid, boostQuestInfo.q_type.ToString(), string.Empty);
            }

            // Marks the doubling before Close so that TweenCompClose passes true to GetMedal;
            // Close is ignored if a tween is running.
            isShowR = true;
            Close();
		}
		else
		{
            // A failed ad only logs the failure; the popup stays open, and the player can try
            // again once isShowAd clears.
            Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_QUEST_REWARD_MULTIPLE, GameConstant.ADActionType.FAILED, Singleton<NetworkManager>.Instance.userInfo.game_level);
        }
    }
}
