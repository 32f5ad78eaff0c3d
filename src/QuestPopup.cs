using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Daily quests in the lobby (popup 36): one row per quest with its progress. Claiming a finished quest
/// offers the doubled reward for an ad (QeustMoreRewardPopup, which calls GetMedal when it closes) when
/// one is available, else claims it at once; the claim reply refreshes the list (InitPopup). A quest can be
/// cancelled for a new one, and after three claims the extra reward is claimed.
/// </summary>
public class QuestPopup : PopupBase<QuestPopup>
{
	public const int QUEST_POPUP = 36;

	public Text[] txtQuests;
	public GameObject goExtraClaim;

	private QuestInfo_Json claimQuest;

	protected QuestPopup() { }

	public override void ShowPopup()
	{
		if (Open(QUEST_POPUP))
			InitPopup();
	}

	public void InitPopup()
	{
		var quests = Singleton<NetworkManager>.Instance.questInfoList;
		for (int i = 0; i < txtQuests.Length; i++)
		{
			if (quests == null || i >= quests.Count)
			{
				txtQuests[i].text = string.Empty;
				continue;
			}
			QuestInfo_Json q = quests[i];
			txtQuests[i].text = string.Format("{0}/{1}  +{2}", q.process_value, q.q_goal_num, q.q_reward_1_num);
		}
		// The extra reward opens after three claimed quests.
		QuestExtraInfo_Json extra = Singleton<NetworkManager>.Instance.questExtraInfo;
		goExtraClaim.SetActive(extra != null && extra.extraGoalProcess >= 3);
	}

	/// <summary>The claim button of quest row index.</summary>
	public void OnClickClaim(int index)
	{
		var quests = Singleton<NetworkManager>.Instance.questInfoList;
		if (isTween || quests == null || index >= quests.Count || quests[index].process_value < quests[index].q_goal_num)
			return;
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		claimQuest = quests[index];
		if (Singleton<NetworkManager>.Instance.ad_honor_double_available_cnt > 0 && Singleton<AdManager>.Instance.IsAdLoaded())
			PopupSingleton<QeustMoreRewardPopup>.Instance.ShowPopup(claimQuest);
		else
			GetMedal(false);
	}

	/// <summary>The cancel button of quest row index: the server gives a new quest in its place.</summary>
	public void OnClickCancel(int index)
	{
		var quests = Singleton<NetworkManager>.Instance.questInfoList;
		if (isTween || quests == null || index >= quests.Count)
			return;
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Singleton<NetworkManager>.Instance.CancelQuestForNetwork(quests[index].qid, InitPopup);
	}

	public void OnClickExtraClaim()
	{
		if (isTween)
			return;
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Singleton<NetworkManager>.Instance.ExtraClaimQuestForNetwork(InitPopup);
	}

	public void GetMedal(bool isDouble)
	{
		if (claimQuest == null)
			return;
		string qid = claimQuest.qid;
		claimQuest = null;
		Singleton<NetworkManager>.Instance.ClaimQuestForNetwork(qid, InitPopup, isDouble);
	}
}
