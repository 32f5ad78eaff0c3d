using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Level info of a treasure-box level in game (popup 30): shows the level; play spends a life and
/// restarts as a treasure level, without lives it goes to the life shop.
/// </summary>
public class TreasureBoxLevelInfoPopup : PopupBase<TreasureBoxLevelInfoPopup>
{
	public Text txtLevel;

	protected TreasureBoxLevelInfoPopup() { }

	public override void ShowPopup()
	{
		if (Open(POPUP_DEFINE.TREASUREBOX_LEVELINFO_POPUP))
			txtLevel.text = GameGlobalData.NowPlayTreasureLevel.ToString();
	}

	public void OnClickPlay()
	{
		if (isTween)
			return;
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		if (Singleton<LifeManager>.Instance.life > 0 || Singleton<LifeManager>.Instance.isFreeLife == 1)
		{
			Close();
			Singleton<LifeManager>.Instance.RemoveOneLife();
			PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(true, true, false);
		}
		else
		{
			Close();
			POPUP_DEFINE.Add(POPUP_DEFINE.TREASUREBOX_LEVELINFO_POPUP);
			POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
		}
	}
}
