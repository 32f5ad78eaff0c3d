using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One coin-pack row of the coin shop: coins and store price, and its buy button (store purchase, then
/// buy_coin on the game server). Coin packs cid 1..6 are the store products hs_coin_60..2200.
/// </summary>
public class CoinItem : MonoBehaviour
{
	private static readonly string[] productIds = { "hs_coin_60", "hs_coin_110", "hs_coin_230", "hs_coin_500", "hs_coin_1100", "hs_coin_2200" };

	public Text txtCoin;
	public Text txtPrice;
	public Button btnBuy;

	private CoinList_Json info;

	private void Awake()
	{
		btnBuy.onClick.AddListener(OnClickBuy);
	}

	private static string ProductId(int cid)
	{
		return cid >= 1 && cid <= productIds.Length ? productIds[cid - 1] : string.Empty;
	}

	/// <summary>index is the row in the shop list.</summary>
	public void SetItem(CoinList_Json coin, int index)
	{
		info = coin;
		txtCoin.text = coin.coin.ToString();
		txtPrice.text = Singleton<InAppManager>.Instance.GetProductMoneyString(ProductId(coin.cid));
	}

	public void OnClickBuy()
	{
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		string productId = ProductId(info.cid);
		int cid = info.cid;
		NetworkManager network = Singleton<NetworkManager>.Instance;
		network.ShowLoadingAnimation(true, true);
		Singleton<InAppManager>.Instance.PurchaseItem(productId,
			e => network.SendBuyCoin(e, productId, cid, () => network.ShowLoadingAnimation(false, false),
				() => PackageItem.OnFailed(IAPFailPopup.FailType.GameServer)),
			(product, reason) => PackageItem.OnFailed(IAPFailPopup.FailType.IAP));
	}
}
