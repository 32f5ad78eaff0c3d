/*
 * Shows a lobby popup that promotes one of three consumables (MOVE_3, UFO or TURTLE). It offers to
 * use one the player already owns, or to buy the first bundle when none is usable. ShowPopup sets
 * the popup state and raises the lobby blocker, then calls InitPopup, which picks the item, fills
 * the name, description, sprites and price, and starts the effect coroutine before the open tween
 * runs. The use and buy handlers turn on one of the GameGlobalData is_use_*_item flags; the buy
 * path first goes through NetworkManager.ItemBuy and ends in OnItemBuySuccessed. currentItem
 * carries the chosen item id from InitPopup to those handlers, and isTween blocks input while a
 * tween runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbyItemRecommedPopup : PopupSingleton<LobbyItemRecommedPopup>
{

    public GameObject Switch;
    public GameObject Main;
    /// <summary>
    /// Set when an open or close tween starts and cleared by TweenComp or TweenCompClose;
    /// ShowPopup, Close, Close1 and ItemUseButton return early while it is set, so tweens cannot
    /// overlap.
    /// </summary>
    private bool isTween = false;

    public Text itemName;
    public Text itemDescription;
    /// <summary>
    /// Indexed by the 0/1/2 pick made in InitPopup (0 MOVE_3, 1 UFO, 2 TURTLE), so it needs at
    /// least three sprites.
    /// </summary>
    public Sprite[] itemImage;

    public GameObject effect1, effect2;
    public Image img1, img2;

    public GameObject UseButtonObj;
    public GameObject BuyButtonObj;

    /// <summary>
    /// Indexed by buyItemIndex - 1 in OnItemBuySuccessed; because buyItemIndex is 1 on every buy,
    /// only element 0 is read.
    /// </summary>
    public Transform[] fromPositions;

    public Vector3 move3Pos;

    /// <summary>
    /// Bundle number sent to ItemBuy; ItemBuyButton resets it to 1, so this popup only ever buys
    /// the first bundle.
    /// </summary>
    private int buyItemIndex = 1;
    /// <summary>
    /// Cleared when a purchase request is sent and set again only by ShowPopup, so repeated taps
    /// cannot send a second ItemBuy while one is pending.
    /// </summary>
    private bool isItem = true;

    public Text coinText;

    #region STRING_ID
    [Header("STRING_ID")]
    [SerializeField]
    private string strID_Move_Name;

    [SerializeField]
    private string strID_UFO_Name;

    [SerializeField]
    private string strID_TURTLE_Name;
    #endregion

    /// <summary>
    /// Goods.Type id of the promoted item, or 0 after Close, ItemUseButton or a successful buy.
    /// </summary>
    private int currentItem;

    /// <summary>
    /// Picks the promoted item and fills the popup; must run before the open tween because the
    /// button handlers read currentItem.
    /// </summary>
    void InitPopup()
    {
        GameGlobalData.recommed_retry_count = 0;
        int rand = 0;
        List<int> itemRand = new List<int>();
        // Each inventory entry with a count above zero adds its pick index; UFO and TURTLE are
        // added only while their buff value is 0. Duplicate inventory entries add the same index
        // twice, which makes that item more likely in the random pick.
        for (int i = 0; i < Singleton<NetworkManager>.Instance.userInfo.myItemList.Count; ++i)
        {
            if (Singleton<NetworkManager>.Instance.userInfo.myItemList[i].iid == (int)Goods.Type.MOVE_3 && Singleton<NetworkManager>.Instance.userInfo.myItemList[i].item_cnt > 0)
            {
                itemRand.Add(0);
            }
            if (Singleton<NetworkManager>.Instance.userInfo.myItemList[i].iid == (int)Goods.Type.UFO && Singleton<NetworkManager>.Instance.userInfo.myItemList[i].item_cnt > 0)
            {
                if (Singleton<LifeManager>.Instance.isUFOBuff == 0)
                {
                    itemRand.Add(1);
                }
            }
            if (Singleton<NetworkManager>.Instance.userInfo.myItemList[i].iid == (int)Goods.Type.TURTLE && Singleton<NetworkManager>.Instance.userInfo.myItemList[i].item_cnt > 0)
            {
                if (Singleton<LifeManager>.Instance.isTurtleBuff == 0)
                {
                    itemRand.Add(2);
                }
            }
        }

        bool hasItem = false;
        // The analytics call puts "Popup Impression" in the first slot when a usable item exists
        // and in the second slot otherwise; Close checks is_use_item_buy to use the same slot for
        // its close event.
        if (itemRand.Count > 0)
        {
			GameGlobalData.is_use_item_buy = true;
            FacebookManager.Instance.SendAppEventStartItem("Popup Impression", "NULL", "NULL" , "NULL", "NULL", "NULL");

        }
        else
        {
            hasItem = true;
            GameGlobalData.is_use_item_buy = false;
            FacebookManager.Instance.SendAppEventStartItem("NULL", "Popup Impression", "NULL", "NULL", "NULL", "NULL");
        }

        // With no usable item the popup shows Buy and picks from all three, because
        // Random.Range(0, 3) on ints excludes 3 and gives 0 to 2. Otherwise it shows Use and picks
        // one entry of itemRand; for example, itemRand {0, 2} gives MOVE_3 or TURTLE with equal
        // odds.
        if (hasItem)
        {
            BuyButtonObj.SetActive(true);
            UseButtonObj.SetActive(false);
            rand = Random.Range(0, 3);
        }
        else
        {
            BuyButtonObj.SetActive(false);
            UseButtonObj.SetActive(true);
            rand = itemRand[Random.Range(0, itemRand.Count)];
        }

        Singleton<LocaleManager>.Instance.UpdateFont(itemDescription);

        if (rand == 0)
        {
            Singleton<LocaleManager>.Instance.SetString(itemName, strID_Move_Name);
            // The localized template receives the item's localized name, just set on itemName, as
            // its {0} argument.
            itemDescription.text = string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Item_Inducement_02"), itemName.text);

            img1.sprite = itemImage[0];
            img2.sprite = itemImage[0];
            currentItem = (int)Goods.Type.MOVE_3;

            // Shows bundle_1_price from the server item list entry for this item; the literal is
            // used only when the list has no such entry.
            if (Singleton<NetworkManager>.Instance.itemList.Find((ItemList_Json Item) =>
            {
                return Item.iid == (int)Goods.Type.MOVE_3;
            }) != null)
            {
                coinText.text = Singleton<NetworkManager>.Instance.itemList.Find((ItemList_Json Item) =>
                {
                    return Item.iid == (int)Goods.Type.MOVE_3;
                }).bundle_1_price.ToString();
            }
            else
            {
                coinText.text = "15";
            }
        }
        else if (rand == 1)
        {
            Singleton<LocaleManager>.Instance.SetString(itemName, strID_UFO_Name);
            itemDescription.text = string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Item_Inducement_02"), itemName.text);

            img1.sprite = itemImage[1];
            img2.sprite = itemImage[1];
            currentItem = (int)Goods.Type.UFO;

            if (Singleton<NetworkManager>.Instance.itemList.Find((ItemList_Json Item) =>
            {
                return Item.iid == (int)Goods.Type.UFO;
            }) != null)
            {
                coinText.text = Singleton<NetworkManager>.Instance.itemList.Find((ItemList_Json Item) =>
                {
                    return Item.iid == (int)Goods.Type.UFO;
                }).bundle_1_price.ToString();
            }
            else
            {
                coinText.text = "20";
            }
        }
        else if (rand == 2)
        {
            Singleton<LocaleManager>.Instance.SetString(itemName, strID_TURTLE_Name);
            itemDescription.text = string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Item_Inducement_02"), itemName.text);

            img1.sprite = itemImage[2];
            img2.sprite = itemImage[2];
            currentItem = (int)Goods.Type.TURTLE;

            if (Singleton<NetworkManager>.Instance.itemList.Find((ItemList_Json Item) =>
            {
                return Item.iid == (int)Goods.Type.TURTLE;
            }) != null)
            {
                coinText.text = Singleton<NetworkManager>.Instance.itemList.Find((ItemList_Json Item) =>
                {
                    return Item.iid == 7;
                }).bundle_1_price.ToString();
            }
            else
            {
                coinText.text = "20";
            }
        }

        StartCoroutine("ShowAnimmation");
    }

    /// <summary>
    /// Shows effect1 and plays the NEW_ITEM sound after 0.3 s. After another 0.7 s, one second in
    /// total, it swaps effect1 for effect2.
    /// </summary>
    IEnumerator ShowAnimmation()
    {
        effect1.SetActive(true);
        effect2.SetActive(false);
        yield return new WaitForSeconds(0.3f);
        AudioManager.PlayEffect(SoundCommon.NEW_ITEM, false);
        yield return new WaitForSeconds(0.7f);
        effect1.SetActive(false);
        effect2.SetActive(true);
    }

    /// <summary>
    /// The state and blocker are set before InitPopup fills the content. isTween is raised just
    /// before the tween so a second call cannot start another one until TweenComp runs.
    /// </summary>
    public void ShowPopup()
    {
        if (isTween) return;

		isItem = true;

        POPUP_DEFINE.POPUP_STATE = (int)POPUP_DEFINE.ORDER.COIN_RECOMMEND;
        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);

        InitPopup();

        isTween = true;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(TweenComp);
    }

    public void TweenComp()
    {
        isTween = false;
    }

    /// <summary>
    /// User dismissal: sends the close event in the same analytics slot as the impression, clears
    /// currentItem, then tweens out. Close1 skips both of these steps.
    /// </summary>
    public void Close()
    {
        if (isTween) return;

        if (GameGlobalData.is_use_item_buy)
        {
			FacebookManager.Instance.SendAppEventStartItem("Close Button Clicked", "NULL", "NULL", "NULL", "NULL", "NULL");
        }
        else {
			FacebookManager.Instance.SendAppEventStartItem("NULL", "Close Button Clicked", "NULL", "NULL", "NULL", "NULL");
		}


		currentItem = 0;
        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    public void Close1()
    {
        if (isTween) return;

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    /// <summary>
    /// Runs after either close tween. The blocker stays up while POPUP_DEFINE still holds queued
    /// popups, such as the ones ItemBuyButton adds.
    /// </summary>
    public void TweenCompClose()
    {
        isTween = false;

        Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = (int)POPUP_DEFINE.ORDER.NONE;

        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
        }
    }

    /// <summary>
    /// Resets all three flags and then sets the one matching currentItem, so at most one is true;
    /// if currentItem is 0, all stay false.
    /// </summary>
    public void ItemUseButton()
    {
        if (isTween) return;

		GameGlobalData.is_use_move_item = false;
		GameGlobalData.is_use_ufo_item = false;
		GameGlobalData.is_use_turtle_item = false;

		if (currentItem == (int)Goods.Type.MOVE_3)
		{
			GameGlobalData.is_use_move_item = true;
		}
		else if (currentItem == (int)Goods.Type.UFO)
		{
			GameGlobalData.is_use_ufo_item = true;
		}
		else if (currentItem == (int)Goods.Type.TURTLE)
		{
			GameGlobalData.is_use_turtle_item = true;
		}

		FacebookManager.Instance.SendAppEventStartItem("Use Button Clicked", "NULL", "NULL", "NULL", "NULL","NULL");

		currentItem = 0;
		Close1();

	}

	/// <summary>
	/// Guarded by isItem, not isTween. It compares the player's coins with bundle 1's price for
	/// currentItem before sending the purchase.
	/// </summary>
	public void ItemBuyButton()
    {
        if (!isItem) return;

        buyItemIndex = 1;
        for (int i = 0; i < Singleton<NetworkManager>.Instance.itemList.Count; ++i)
        {
            // Example: 10 coins against a bundle_1_price of 15 closes this popup, queues
            // COIN_RECOMMEND and then COINSHOP, and calls CheckStarterPack(1). With 15 coins it
            // falls through to the purchase, and with no matching list entry the purchase is sent
            // without a check.
            if (Singleton<NetworkManager>.Instance.itemList[i].iid == currentItem && buyItemIndex == 1 && Singleton<NetworkManager>.Instance.userInfo.coin < Singleton<NetworkManager>.Instance.itemList[i].bundle_1_price)
            {
                Close1();
				POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.COIN_RECOMMEND);
                GameGlobalData.CoinShopLocation = 1;
                POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.COINSHOP);
				Singleton<NetworkManager>.Instance.CheckStarterPack(1);
				return;
            }
        }

		FacebookManager.Instance.SendAppEventStartItem("NULL", "Buy Button Clicked", "NULL", "NULL", "NULL", "NULL");

		// Cleared before the request so that further taps return early until ShowPopup runs again.
		isItem = false;
        Singleton<NetworkManager>.Instance.ItemBuy(currentItem, buyItemIndex, "recommended");
    }

    /// <summary>
    /// Expects currentItem to still hold the id set by InitPopup. It plays the earn effect with the
    /// count and time of ItemShop[buyItemIndex - 1], moving from fromPositions[0] to move3Pos.
    /// </summary>
    public void OnItemBuySuccessed()
    {
        Goods.Type type = Goods.Type.NONE;
        Vector3 toPos = transform.position;

        switch (currentItem)
        {
            case (int)Goods.Type.MOVE_3: type = Goods.Type.MOVE_3; toPos = move3Pos; break;
            case (int)Goods.Type.UFO: type = Goods.Type.UFO; toPos = move3Pos; break;
            case (int)Goods.Type.TURTLE: type = Goods.Type.TURTLE; toPos = move3Pos; break;
        }

        if(type != Goods.Type.NONE && buyItemIndex != -1)
        {
            GoodsEarnManager.Instance.ShowEarnEffect(transform, type, Singleton<LocalDataManager>.Instance.var.ItemShop[buyItemIndex - 1].count, Singleton<LocalDataManager>.Instance.var.ItemShopScaleLobby, fromPositions[buyItemIndex - 1].position, toPos, Singleton<LocalDataManager>.Instance.var.ItemShop[buyItemIndex - 1].time, GameConstant.EARN_GOODS_MOVE_AROUND_SPEED, Singleton<LocalDataManager>.Instance.var.ItemShopMoveSpeed);
        }

        // Same exclusive flag reset as ItemUseButton, so the item just bought is also marked for
        // use before currentItem is cleared and the popup closes without analytics.
        GameGlobalData.is_use_move_item = false;
        GameGlobalData.is_use_ufo_item = false;
        GameGlobalData.is_use_turtle_item = false;

        if (currentItem == (int)Goods.Type.MOVE_3)
        {
            GameGlobalData.is_use_move_item = true;
        }
        else if (currentItem == (int)Goods.Type.UFO)
        {
            GameGlobalData.is_use_ufo_item = true;
        }
        else if (currentItem == (int)Goods.Type.TURTLE)
        {
            GameGlobalData.is_use_turtle_item = true;
        }

        currentItem = 0;
        Close1();
    }
}
