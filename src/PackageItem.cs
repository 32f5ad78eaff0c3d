using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One package row of the coin shop: name, coins and store price, and its buy button (store purchase,
/// then buy_package on the game server). Packages pid 12..16 are the store products toy..legendary.
/// </summary>
public class PackageItem : MonoBehaviour
{
	private static readonly string[] productIds = { "toy_bundle_pack", "super_bundle_pack", "mega_bundle_pack", "giant_bundle_pack", "legendary_bundle_pack" };

	public Text txtName;
	public Text txtCoin;
	public Text txtPrice;
	public GameObject goBest;
	public Button btnBuy;

	private PackageList_Json info;

	private void Awake()
	{
		btnBuy.onClick.AddListener(OnClickBuy);
	}

	public static string ProductId(int pid)
	{
		int index = pid - 12;
		return index >= 0 && index < productIds.Length ? productIds[index] : string.Empty;
	}

	/// <summary>mode 0 is a plain row, 1 and 2 the highlighted ones; index is the row (1-based).</summary>
	public void SetItem(PackageList_Json package, int mode, int index)
	{
		info = package;
		txtName.text = package.name;
		txtCoin.text = package.coin.ToString();
		txtPrice.text = Singleton<InAppManager>.Instance.GetProductMoneyString(ProductId(package.pid));
		if (goBest != null)
			goBest.SetActive(mode != 0);
	}

	public void OnClickBuy()
	{
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Purchase(info.pid, null);
	}

	/// <summary>Buys a package in the store and has the game server grant it; failures open IAPFailPopup.</summary>
	public static void Purchase(int pid, Action onSuccess)
	{
		string productId = ProductId(pid);
		NetworkManager network = Singleton<NetworkManager>.Instance;
		network.ShowLoadingAnimation(true, true);
		Singleton<InAppManager>.Instance.PurchaseItem(productId,
			e => network.SendBuyPackage(e, productId, pid, () =>
			{
				network.ShowLoadingAnimation(false, false);
				if (onSuccess != null)
					onSuccess();
			}, () => OnFailed(IAPFailPopup.FailType.GameServer)),
			(product, reason) => OnFailed(IAPFailPopup.FailType.IAP));
	}

	public static void OnFailed(IAPFailPopup.FailType type)
	{
		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);
		PopupSingleton<IAPFailPopup>.Instance.ShowPopup(type);
	}
}
