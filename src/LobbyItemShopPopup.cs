/*
 * Shows a lobby item shop popup that sells one item, read from CurrentItem, in three bundles.
 * CurrentItem is not set here and must hold the item id before ShowPopup. InitPopup hides all item
 * objects, then for MOVE_3, UFO or TURTLE shows the matching one and fills the price, count and
 * sale labels from NetworkManager's item list. BuyItem checks connectivity and the coin balance;
 * it then either calls NetworkManager.ItemBuy or closes and queues follow-up popups, with this
 * shop first so it reopens. OnItemBuySuccessed and OnItemBuyFailed handle the result, while
 * isTween and isItem block input during tweens and pending purchases.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbyItemShopPopup : PopupSingleton<LobbyItemShopPopup>
{

    public GameObject Switch;
    public GameObject Main;
    public bool isTween = false;

    public Text ItemNameText;

    public Sprite[] ItemImage;

    /// <summary>
    /// Only MOVE_3, UFO and TURTLE fill the popup. Any other id leaves every item object hidden and
    /// the labels holding their previous text.
    /// </summary>
    public int CurrentItem;

    public Text Item1CoinText;
    public Text Item2CoinText;
    public Text Item3CoinText;
    public Text Item1CntText;
    public Text Item2CntText;
    public Text Item3CntText;

    public Text Item2SaleText;
    public Text Item3SaleText;

    /// <summary>
    /// Only itemObj5, itemObj6 and itemObj7 are ever activated, for MOVE_3, UFO and TURTLE
    /// respectively.
    /// </summary>
    public GameObject itemObj1, itemObj2, itemObj3, itemObj4, itemObj5, itemObj6, itemObj7;

    [Header("EarnItems")]
    public Transform[] fromPositions;
    /// <summary>
    /// Target positions chosen per item type in OnItemBuySuccessed.
    /// </summary>
    [HideInInspector]
    public Vector3 move3Pos;
    [HideInInspector]
    public Vector3 ufoPos;
    [HideInInspector]
    public Vector3 turtlePos;

    /// <summary>
    /// -1 until BuyItem stores the chosen bundle number; InitPopup resets it on every show.
    /// </summary>
    private int buyItemIndex = -1;
    /// <summary>
    /// Cleared when ItemBuy is sent; TweenCompClose and ShowPopup set it again.
    /// </summary>
    private bool isItem = true;

    #region STRING_ID
    [Header("STRING_ID")]
    [SerializeField]
    private string strID_Move_Name;

    [SerializeField]
    private string strID_UFO_Name;

    [SerializeField]
    private string strID_TURTLE_Name;

    [SerializeField]
    private string strID_PUNCH_Name;

    [SerializeField]
    private string strID_SHOVEL_Name;

    [SerializeField]
    private string strID_DART_Name;

    [SerializeField]
    private string strID_NETGUN_Name;

    [SerializeField]
    private string strID_SCISSORS_Name;
    #endregion

    /// <summary>
    /// All seven objects are hidden first so that an object shown for the previous item does not
    /// stay visible.
    /// </summary>
    void InitPopup()
    {
        buyItemIndex = -1;

        itemObj1.SetActive(false);
        itemObj2.SetActive(false);
        itemObj3.SetActive(false);
        itemObj4.SetActive(false);
        itemObj5.SetActive(false);
        itemObj6.SetActive(false);
        itemObj7.SetActive(false);

        if (CurrentItem == (int)Goods.Type.MOVE_3)
        {
            Singleton<LocaleManager>.Instance.SetString(ItemNameText, strID_Move_Name);
            itemObj5.SetActive(true);

            // The loop does not break, so if several entries share the id, the labels keep the
            // last one's values. Counts get an "X " prefix and only bundles 2 and 3 show a sale
            // rate; for example, a rate of 10 shows "10%".
            for (int i = 0; i < Singleton<NetworkManager>.Instance.itemList.Count; ++i)
            {
                if (Singleton<NetworkManager>.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        if (CurrentItem == (int)Goods.Type.UFO)
        {
            Singleton<LocaleManager>.Instance.SetString(ItemNameText, strID_UFO_Name);
            itemObj6.SetActive(true);

            for (int i = 0; i < Singleton<NetworkManager>.Instance.itemList.Count; ++i)
            {
                if (Singleton<NetworkManager>.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        if (CurrentItem == (int)Goods.Type.TURTLE)
        {
            Singleton<LocaleManager>.Instance.SetString(ItemNameText, strID_TURTLE_Name);
            itemObj7.SetActive(true);

            for (int i = 0; i < Singleton<NetworkManager>.Instance.itemList.Count; ++i)
            {
                if (Singleton<NetworkManager>.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + Singleton<NetworkManager>.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = Singleton<NetworkManager>.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
    }

    /// <summary>
    /// Lowers the lobby's top UI depth to 0 while the shop is open; TweenCompClose sets it back to
    /// 1.
    /// </summary>
    public void ShowPopup()
    {
        if (isTween) return;

        Singleton<Lobby>.Instance.SetTopUIDepth(0);

        isItem = true;

        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        POPUP_DEFINE.POPUP_STATE = (int)POPUP_DEFINE.ORDER.ITEM_SHOP;

        InitPopup();

        isTween = true;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(TweenComp);
    }

    public void TweenComp()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween) return;

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    /// <summary>
    /// Also re-enables isItem, so a purchase left pending or failed does not lock the buy buttons
    /// the next time the shop opens.
    /// </summary>
    public void TweenCompClose()
    {
        isTween = false;
        isItem = true;

        POPUP_DEFINE.POPUP_STATE = (int)POPUP_DEFINE.ORDER.NONE;

        Singleton<Lobby>.Instance.SetTopUIDepth(1);

        Switch.SetActive(false);

        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
        }
    }

    /// <summary>
    /// idx selects bundle 1, 2 or 3. Taps are ignored while tweening or while a purchase is
    /// pending.
    /// </summary>
    public void BuyItem(int idx)
    {
        if (!isItem) return;
        if (isTween) return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
        // When offline, closes and queues ITEM_SHOP followed by NOTICE_JOIN_TO_INTERNET, and sends
        // no request.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Close();
            POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.ITEM_SHOP);
            POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.NOTICE_JOIN_TO_INTERNET);
        }
        else
        {
			// 캐시가 없으면 캐시샵으로 이동하기
			buyItemIndex = idx;

			for (int i = 0; i < Singleton<NetworkManager>.Instance.itemList.Count; ++i)
			{
				if (Singleton<NetworkManager>.Instance.itemList[i].iid == CurrentItem)
				{
					// For an idx outside 1 to 3, price stays -1, which skips the coin check and
					// goes straight to ItemBuy.
					int price = -1;
					if (idx == 1) {
						price = Singleton<NetworkManager>.Instance.itemList[i].bundle_1_price;
					}
					else if (idx == 2) {
						price = Singleton<NetworkManager>.Instance.itemList[i].bundle_2_price;
					}
					else if (idx == 3) {
						price = Singleton<NetworkManager>.Instance.itemList[i].bundle_3_price;
					}

					// Example: 40 coins with idx 2 and a bundle_2_price of 50 redirects to the
					// coin shop; with 50 coins the purchase proceeds. CoinShopLocation is set to 1
					// before the coin shop is queued.
					if (price >= 0 && Singleton<NetworkManager>.Instance.userInfo.coin < price)
					{
						Close();
						POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.ITEM_SHOP);
						GameGlobalData.CoinShopLocation = 1;

						// The same payload goes to both the coin shop and the starter pack popup,
						// recording the source, player state and target item and price.
						Dictionary<string, System.Object> setAppEventPayload = new Dictionary<string, System.Object>() {
							{"FROM_WHERE",  "Lobby Item Shop Popup"},
                            {"PLAYER_LEVEL",  Singleton<NetworkManager>.Instance.userInfo.game_level},
                            {"LEVEL",		PopupSingleton<LevelInfoPopup>.Instance.GetCurrentLevel()},
                            {"CURRENT_COINS",  Singleton<NetworkManager>.Instance.userInfo.coin},
                            {"CURRENT_LIVES",  Singleton<NetworkManager>.Instance.userInfo.life},
                            {"TARGET_ITEM",  CurrentItem},
							{"TARGET_PRICE",  price}
						};
						PopupSingleton<PackageCoinShop>.Instance.setAppEventPayload(setAppEventPayload);
						POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.COINSHOP);

						PopupSingleton<StarterPackPopup>.Instance.setAppEventPayload(setAppEventPayload);
						Singleton<NetworkManager>.Instance.CheckStarterPack(4);

						return;
					}
				}

			}

			// Cleared before the request so further taps return early until the popup closes or
			// reopens.
			isItem = false;
            Singleton<NetworkManager>.Instance.ItemBuy(CurrentItem, idx, "normal");
        }
    }

    /// <summary>
    /// Picks the item type and target position for the bought item, logs the item, and closes the
    /// popup.
    /// </summary>
    public void OnItemBuySuccessed()
    {
        Goods.Type type = Goods.Type.NONE;
        Vector3 toPos = transform.position;

        switch (CurrentItem)
        {
            case (int)Goods.Type.MOVE_3: type = Goods.Type.MOVE_3; toPos = move3Pos; Debug.Log("CURRENT_ITEM : MOVE+3" + CurrentItem); break;
            case (int)Goods.Type.UFO: type = Goods.Type.UFO; toPos = ufoPos; Debug.Log("CURRENT_ITEM : UFO" + CurrentItem); break;
            case (int)Goods.Type.TURTLE: type = Goods.Type.TURTLE; toPos = turtlePos; Debug.Log("CURRENT_ITEM : TURTLE" + CurrentItem); break;
        }

        Close();
    }

    /// <summary>
    /// Acts only when the device is offline, queuing the shop and the internet notice just as
    /// BuyItem does. On other failures the popup stays open with isItem false until it is closed.
    /// </summary>
    public void OnItemBuyFailed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Close();
            POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.ITEM_SHOP);
            POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.NOTICE_JOIN_TO_INTERNET);
        }
    }
}
