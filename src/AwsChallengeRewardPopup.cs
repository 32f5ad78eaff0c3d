using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reward notice of the Amazon challenge: set_ev_amazon_reward stores the moment and the reward page in
/// Info; the popup shows them and the claim button opens the page.
/// </summary>
public class AwsChallengeRewardPopup : PopupBase<AwsChallengeRewardPopup>
{
	public const int AWS_CHALLENGE_REWARD_POPUP = 57;

	public class PopupInfo
	{
		public AWSChallenge.MOMENT_TYPE moment;
		public string url;

		public PopupInfo(AWSChallenge.MOMENT_TYPE moment, string url)
		{
			this.moment = moment;
			this.url = url;
		}
	}

	public PopupInfo Info;
	public Text txtMoment;

	protected AwsChallengeRewardPopup() { }

	public override void ShowPopup()
	{
		if (Info != null && Open(AWS_CHALLENGE_REWARD_POPUP))
			txtMoment.text = Info.moment.ToString();
	}

	public void OnClickClaim()
	{
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		if (!string.IsNullOrEmpty(Info.url))
			Application.OpenURL(Info.url);
		Info = null;
		Close();
	}
}
