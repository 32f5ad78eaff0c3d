/*
 * Recommends one of three items (move, UFO, turtle) and lets the player use an owned copy or buy
 * one with coins. ShowPopup shows the coin and life bars, raises the game blocker and calls
 * InitPopup. InitPopup picks the item from inventory and buff state, fills in the text, icons and
 * price, and starts the reveal coroutine. ItemUseButton and OnItemBuySuccessed set exactly one of
 * GameGlobalData's three is_use flags for the chosen item and close through Close1. ItemBuyButton
 * either starts a purchase through NetworkManager.ItemBuy or, when coins are short, routes to the
 * coin shop. currentItem links these steps; Close, ItemUseButton and OnItemBuySuccessed reset it
 * to 0, but Close1 alone does not, so the coin-shop route keeps it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class InGameItemRecommedPopup : PopupSingleton<InGameItemRecommedPopup>
{
    //-----------------------------------
    // Attribute
    //-----------------------------------
    public GameObject Switch;
    public GameObject Main;

    //-----------------------------------
    // Variable
    //-----------------------------------
    // is Tween
    public bool isTween = false;  

    public Text itemName;
    public Text itemDescription;

    public Sprite[] itemImage;

    public GameObject effect1;
    public GameObject effect2;

    public Image img1;
    public Image img2;

    public GameObject UseButtonObj;
    public GameObject BuyButtonObj;

    public Transform[] fromPositions;
    public Vector3 move3Pos;
    public Text coinText;

    [Header("STRING_ID")]
    [SerializeField] private string strID_Move_Name;
    [SerializeField] private string strID_UFO_Name;
    [SerializeField] private string strID_TURTLE_Name;

    /// <summary>
    /// Holds the ITEM_INDEX constant of the item on show, or 0; a value left over from an earlier
    /// opening makes InitPopup show that item again.
    /// </summary>
    private int currentItem = 0;

    /// <summary>
    /// Bundle slot used for purchases; ItemBuyButton sets it to 1, and OnItemBuySuccessed reads
    /// ItemShop and fromPositions at buyItemIndex - 1, which is element 0.
    /// </summary>
    private int buyItemIndex = 1;

    /// <summary>
    /// ShowPopup sets it true and ItemBuyButton sets it false just before ItemBuy, so one opening
    /// starts at most one purchase.
    /// </summary>
    private bool isItem = true; //InGameCoinShopPopup 에서 넘어왔을때 아이템 update를 두번 수행해서 막기위해 추가


    //-----------------------------------
    // Override Function
    //-----------------------------------


    //-----------------------------------
    // Member Function
    //-----------------------------------
    protected InGameItemRecommedPopup() { }
    private void InitPopup()
    {         
        GameGlobalData.recommed_retry_count = 0;
        
        int random = 0;

        List<int> avail_item = new List<int>();

        // Builds avail_item from slot codes 0 (move), 1 (UFO) and 2 (turtle) for each owned item
        // with a positive count, leaving out UFO and turtle while their buff flag is nonzero. With
        // move and turtle owned and the UFO buff active, avail_item is [0, 2]. A repeated entry
        // for the same iid adds its code twice and doubles its chance of being drawn.
        for (int i = 0; i < Singleton<NetworkManager>.Instance.userInfo.myItemList.Count; i++)
        {
            if (Singleton<NetworkManager>.Instance.userInfo.myItemList[i].iid == GameConstant.ITEM_INDEX_MOVE && Singleton<NetworkManager>.Instance.userInfo.myItemList[i].item_cnt > 0 )
            {               
                avail_item.Add(0);
            }

            if (Singleton<NetworkManager>.Instance.userInfo.myItemList[i].iid == GameConstant.ITEM_INDEX_UFO && Singleton<NetworkManager>.Instance.userInfo.myItemList[i].item_cnt > 0 )
            {                
                if (Singleton<LifeManager>.Instance.isUFOBuff == 0)
                    avail_item.Add(1);
            }

            if (Singleton<NetworkManager>.Instance.userInfo.myItemList[i].iid == GameConstant.ITEM_INDEX_TURTLE && Singleton<NetworkManager>.Instance.userInfo.myItemList[i].item_cnt > 0 )
            {                
                if (Singleton<LifeManager>.Instance.isTurtleBuff == 0)
                    avail_item.Add(2);
            }
        }

        bool IsEmptyItem = false;

        // is_use_item_buy records whether anything was usable; Close reads it to send the close
        // event in the same analytics slot used for the impression here.
        if (avail_item.Count > 0)
        {
            GameGlobalData.is_use_item_buy = true;
            Singleton<FacebookManager>.Instance.SendAppEventStartItem(GameConstant.BUTTON_NAME_PopupImpression, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL);
            
        }
        else
        {
            GameGlobalData.is_use_item_buy = false;
            Singleton<FacebookManager>.Instance.SendAppEventStartItem(GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_PopupImpression, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL);
            IsEmptyItem = true;
        }

        // 갖고 있는 아이템 없음
        if (IsEmptyItem)
        {
            // With nothing usable, the Buy button shows and any of the three items is drawn, since
            // Random.Range with int bounds excludes the upper bound 3; otherwise Use shows and the
            // draw comes from avail_item.
            BuyButtonObj.SetActive(true);
            UseButtonObj.SetActive(false);
            random = UnityEngine.Random.Range(0, 3);
        }
        else
        {
            BuyButtonObj.SetActive(false);
            UseButtonObj.SetActive(true);
            random = avail_item[UnityEngine.Random.Range(0, avail_item.Count)];
        }
       
        Singleton<LocaleManager>.Instance.UpdateFont(itemDescription);

        // A remembered currentItem overrides the draw. After the coin-shop route, which closes
        // with Close1 and keeps currentItem, reopening shows the same item, though Use or Buy is
        // still chosen afresh above.
        if (currentItem == GameConstant.ITEM_INDEX_MOVE)
        {
            random = 0;
        }
        else if (currentItem == GameConstant.ITEM_INDEX_UFO)
        {
            random = 1;
        }
        else if (currentItem == GameConstant.ITEM_INDEX_TURTLE)
        {
            random = 2;
        }

        if (random == 0)
        {
            Singleton<LocaleManager>.Instance.SetString(itemName, strID_Move_Name);
            itemDescription.text = string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Item_Inducement_02"), itemName.text);
            img1.sprite = itemImage[0];
            img2.sprite = itemImage[0];
            currentItem = GameConstant.ITEM_INDEX_MOVE;
            // The price is the item's bundle_1_price from NetworkManager.itemList, or the literal
            // fallback text when no entry has this iid.
            if (Singleton<NetworkManager>.Instance.itemList.Find(Item => Item.iid == currentItem) != null)
            {
                coinText.text = Singleton<NetworkManager>.Instance.itemList.Find(Item => Item.iid == currentItem).bundle_1_price.ToString();
            }
            else
            {
                coinText.text = "15";
            }
        }
        else if (random == 1)
        {
            Singleton<LocaleManager>.Instance.SetString(itemName, strID_UFO_Name);
            itemDescription.text = string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Item_Inducement_02"), itemName.text);
            img1.sprite = itemImage[1];
            img2.sprite = itemImage[1];
            currentItem = GameConstant.ITEM_INDEX_UFO;
            if (Singleton<NetworkManager>.Instance.itemList.Find(Item => Item.iid == currentItem) != null)
            {
                coinText.text = Singleton<NetworkManager>.Instance.itemList.Find(Item => Item.iid == currentItem).bundle_1_price.ToString();
            }
            else
            {
                coinText.text = "20";
            }
        }
        else if (random == 2)
        {
            Singleton<LocaleManager>.Instance.SetString(itemName, strID_TURTLE_Name);
            itemDescription.text = string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Item_Inducement_02"), itemName.text);
            img1.sprite = itemImage[2];
            img2.sprite = itemImage[2];
            currentItem = GameConstant.ITEM_INDEX_TURTLE;
            if (Singleton<NetworkManager>.Instance.itemList.Find(Item => Item.iid == currentItem) != null)
            {
                coinText.text = Singleton<NetworkManager>.Instance.itemList.Find(Item => Item.iid == currentItem).bundle_1_price.ToString();
            }
            else
            {
                coinText.text = "20";
            }
        }
        // Starting a coroutine by name only works if the string matches the method name exactly.
        StartCoroutine("ShowAnimmation");        
    }

    /// <summary>
    /// Reveal timing: effect1 shows at once, the sound plays after 0.3 s, and after another 0.7 s
    /// (1.0 s in all) effect1 gives way to effect2.
    /// </summary>
    IEnumerator ShowAnimmation()
    {
        effect1.SetActive(true);
        effect2.SetActive(false);
        yield return new WaitForSeconds(0.3f);
        AudioManager.PlayEffect(SoundCommon.NEW_ITEM);
        yield return new WaitForSeconds(0.7f);
        effect1.SetActive(false);
        effect2.SetActive(true);
    }

    public void ShowPopup()
    {
        if (isTween)
        {
            return;
        }
        isItem = true; //InGameCoinShopPopup 에서 넘어왔을때 아이템 update를 두번 수행해서 막기위해 추가함

        // The coin and life bars stay visible while the popup is open, and TweenCompClose hides
        // them again.
        Singleton<GameManager>.Instance.CoinUI.SetActive(true);
        Singleton<GameManager>.Instance.LifeUI.SetActive(true);

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.IN_GAME_ITEM_RECOMMED;
        Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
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
        if (isTween)
        {
            return;
        }

        // Close is the player's dismissal: it sends the close event and forgets the item. Close1
        // does neither and is used by the use, buy and coin-shop paths.
        if (GameGlobalData.is_use_item_buy)
        {
            Singleton<FacebookManager>.Instance.SendAppEventStartItem(GameConstant.BUTTON_NAME_CloseButtonClicked, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL);
        }
        else
        {
            Singleton<FacebookManager>.Instance.SendAppEventStartItem(GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_CloseButtonClicked, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL);
        }
        currentItem = 0;

        isTween = true;

        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }
    public void Close1()
    {        

        if (isTween)
        {
            return;
        }
        
        isTween = true;

        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }
    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);

        Singleton<GameManager>.Instance.CoinUI.SetActive(false);
        Singleton<GameManager>.Instance.LifeUI.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.NONE_POPUP;
        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
        }         
    }

    public void ItemUseButton()
    {
        if (isTween)
        {
            return;
        }

        // All three flags are cleared first so that exactly one is set below; if currentItem
        // matches none of them, all three stay false.
        GameGlobalData.is_use_move_item = false;
        GameGlobalData.is_use_ufo_item = false;
        GameGlobalData.is_use_turtle_item = false;

        if (currentItem == GameConstant.ITEM_INDEX_MOVE)
        {
            GameGlobalData.is_use_move_item = true;
        }
        else if (currentItem == GameConstant.ITEM_INDEX_UFO)
        {
            GameGlobalData.is_use_ufo_item = true;
        }
        else if (currentItem == GameConstant.ITEM_INDEX_TURTLE)
        {
            GameGlobalData.is_use_turtle_item = true;
        }

        currentItem = 0;

        Singleton<FacebookManager>.Instance.SendAppEventStartItem(GameConstant.BUTTON_NAME_UseButtonClicked, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL);
        Close1();
    }
    public void ItemBuyButton()
    {
        if (isItem)
        {
            buyItemIndex = 1;

            // Looks up the chosen item's bundle 1 price. If coins fall short, the popup closes
            // through Close1, pushes itself and then the coin shop onto POPUP_DEFINE, sets the
            // recommend location and calls CheckStarterPack. isItem stays true on that route. An
            // item missing from itemList skips the check and goes straight to purchase.
            for (int i = 0; i < Singleton<NetworkManager>.Instance.itemList.Count; ++i)
            {
                if (Singleton<NetworkManager>.Instance.itemList[i].iid == currentItem && buyItemIndex == 1)
                { 
                    if (Singleton<NetworkManager>.Instance.userInfo.coin < Singleton<NetworkManager>.Instance.itemList[i].bundle_1_price)
                    {
                        Close1();
                        POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_ITEM_RECOMMED);
                        GameGlobalData.CoinShopLocation = GameConstant.COINSHOP_PATTERN_InGame_Recommend;
                        POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_POPUP);                        
                        Singleton<NetworkManager>.Instance.CheckStarterPack();
                        return;
                    }
                }
            }

            Singleton<FacebookManager>.Instance.SendAppEventStartItem(GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_BuyButtonClicked, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL, GameConstant.BUTTON_NAME_NULL);


            // Cleared before the request so further presses during this opening do nothing;
            // ShowPopup sets it back to true.
            isItem = false;
            Singleton<NetworkManager>.Instance.ItemBuy(currentItem, buyItemIndex, GameConstant.PURCHASE_CATEGORY_RECOMMENED);
        }
        
    }


    /// <summary>
    /// Runs after a successful purchase: it plays the earn effect for the bought item, then marks
    /// the item for use exactly as ItemUseButton does.
    /// </summary>
    public void OnItemBuySuccessed()
    {
        Goods.Type type = Goods.Type.NONE;
        Vector3 pos = this.transform.position;

        // All three items fly to move3Pos; an unmatched currentItem leaves type as NONE, and no
        // effect plays.
        switch (currentItem)
        {
            case GameConstant.ITEM_INDEX_MOVE:
                type = Goods.Type.MOVE_3;
                pos = move3Pos;
                break;

            case GameConstant.ITEM_INDEX_UFO:
                type = Goods.Type.UFO;
                pos = move3Pos;
                break;

            case GameConstant.ITEM_INDEX_TURTLE:
                type = Goods.Type.TURTLE;
                pos = move3Pos;
                break;
        }

        if (type != Goods.Type.NONE && buyItemIndex != -1)
        {
            // With buyItemIndex at 1, the count, timing and start position come from ItemShop[0]
            // and fromPositions[0].
            Singleton<GoodsEarnManager>.Instance.ShowEarnEffect(
                transform,
                type,
                Singleton<LocalDataManager>.Instance.@var.ItemShop[buyItemIndex - 1].count,
                Singleton<LocalDataManager>.Instance.@var.ItemShopScaleInGame,
                fromPositions[buyItemIndex - 1].position,
                pos,
                Singleton<LocalDataManager>.Instance.@var.ItemShop[buyItemIndex - 1].time,
                GameConstant.EARN_GOODS_MOVE_AROUND_SPEED,
                Singleton<LocalDataManager>.Instance.@var.ItemShopMoveSpeed
            );
        }

        GameGlobalData.is_use_move_item = false;
        GameGlobalData.is_use_ufo_item = false;
        GameGlobalData.is_use_turtle_item = false;

        if (currentItem == GameConstant.ITEM_INDEX_MOVE)
        {
            GameGlobalData.is_use_move_item = true;
        }
        else if (currentItem == GameConstant.ITEM_INDEX_UFO)
        {
            GameGlobalData.is_use_ufo_item = true;
        }
        else if (currentItem == GameConstant.ITEM_INDEX_TURTLE)
        {
            GameGlobalData.is_use_turtle_item = true;
        }
        currentItem = 0;
        Close1();
    }
}
