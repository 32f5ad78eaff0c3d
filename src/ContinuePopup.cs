using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Out of moves: offers 5 more moves for coins (item_buy of item 1, the "Move+" pack, at its bundle_1_price).
/// A bought continue dispatches BUY_MOVE once the popup has closed (LevelResultChecker adds the moves);
/// giving up (Close) reports the loss (game_end) and opens the level fail popup. Short of coins or offline, the popup waits in the queue behind
/// the coin shop or the connection-lost popup.
/// </summary>
public class ContinuePopup : PopupBase<ContinuePopup>
{
	public const string BUY_MOVE = "BUY_MOVE";
	public const int CONTINUE_IID = 1;

	public Text txtPrice;
	public UIContinuePopUpGoalItem goalItem;

	private enum CloseReason { GIVE_UP, BOUGHT, REQUEUE }
	private CloseReason closeReason;

	protected ContinuePopup() { }

	private int Price
	{
		get
		{
			ItemList_Json item = Singleton<NetworkManager>.Instance.itemList.Find(x => x.iid == CONTINUE_IID);
			return item != null ? item.bundle_1_price : 0;
		}
	}

	public override void ShowPopup()
	{
		if (!Open(POPUP_DEFINE.CONTINUE_POPUP))
			return;
		closeReason = CloseReason.GIVE_UP;
		txtPrice.text = Price.ToString();
		if (goalItem != null)
		{
			goalItem.Show();
			goalItem.SetData(Singleton<IngameDataStorage>.Instance.collectGoals);
		}
	}

	public void BuyButton()
	{
		if (isTween || Singleton<NetworkManager>.Instance.isNetWorking)
			return;
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Requeue(POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP);
		}
		else if (Singleton<NetworkManager>.Instance.userInfo.coin < Price)
		{
			Requeue(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);
		}
		else
		{
			Singleton<NetworkManager>.Instance.ItemBuy(CONTINUE_IID, 1, "normal");
		}
	}

	private void Requeue(int popupBefore)
	{
		closeReason = CloseReason.REQUEUE;
		Close();
		POPUP_DEFINE.Add(POPUP_DEFINE.CONTINUE_POPUP);
		POPUP_DEFINE.Add(popupBefore);
	}

	/// <summary>Called by NetworkManager when the item_buy reply arrives while this popup is shown.</summary>
	public void OnBuyComplete()
	{
		closeReason = CloseReason.BOUGHT;
		Close();
	}

	protected override void TweenCompClose()
	{
		base.TweenCompClose();
		if (closeReason == CloseReason.BOUGHT)
			DispatchEvent(BUY_MOVE);
		else if (closeReason == CloseReason.GIVE_UP)
		{
			LevelResultChecker.SendResult(Singleton<IngameDataStorage>.Instance.GetResultData(false));
			PopupSingleton<LevelFailPopup>.Instance.ShowPopup();
		}
	}
}
