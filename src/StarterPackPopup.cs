using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>Starter package offer in the lobby, opened from the queue when the coins run short; buying closes it.</summary>
public class StarterPackPopup : PopupBase<StarterPackPopup>
{
	public int pid = 12;
	public Text txtPrice;

	private Dictionary<string, object> appEventPayload;

	protected StarterPackPopup() { }

	public void setAppEventPayload(Dictionary<string, object> payload)
	{
		if (payload != null)
			appEventPayload = payload;
	}

	public override void ShowPopup()
	{
		if (!Open(POPUP_DEFINE.INGAME_STARTERPACK_POPUP))
			return;
		txtPrice.text = Singleton<InAppManager>.Instance.GetProductMoneyString(PackageItem.ProductId(pid));
		Singleton<AppEventManager>.Instance.LogFirebaseEvent("OPEN_STARTER_PACK", appEventPayload, true);
	}

	public void OnClickBuy()
	{
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		PackageItem.Purchase(pid, Close);
	}

	protected override void TweenCompClose()
	{
		appEventPayload = null;
		base.TweenCompClose();
	}
}
