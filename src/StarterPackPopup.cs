using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Starter package offer in the lobby, opened from the queue when the coins run short; buying closes it.</summary>
public class StarterPackPopup : StarterPackPopup<StarterPackPopup>
{
	protected StarterPackPopup() : base(POPUP_DEFINE.INGAME_STARTERPACK_POPUP, "OPEN_STARTER_PACK") { }
}

/// <summary>The starter package offer, in the lobby or in game.</summary>
public class StarterPackPopup<T> : PopupBase<T> where T : MonoBehaviour
{
	public int pid = 12;
	public Text txtPrice;

	private Dictionary<string, object> appEventPayload;
	private readonly int popupID;
	private readonly string openEvent;

	protected StarterPackPopup(int popupID, string openEvent)
	{
		this.popupID = popupID;
		this.openEvent = openEvent;
	}

	public void setAppEventPayload(Dictionary<string, object> payload)
	{
		if (payload != null)
			appEventPayload = payload;
	}

	public override void ShowPopup()
	{
		if (!Open(popupID))
			return;
		txtPrice.text = Singleton<InAppManager>.Instance.GetProductMoneyString(PackageItem.ProductId(pid));
		Singleton<AppEventManager>.Instance.LogFirebaseEvent(openEvent, appEventPayload, true);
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
