/*
 * Runs an in-game shop popup that sells one item in three coin bundles and plays a fly-to-target
 * effect after a purchase. ShowPopup fills names, icons, prices, counts and sale rates for
 * CurrentItem from NetworkManager.Instance.itemList, then opens with a tween. Close tweens out,
 * and TweenCompClose hides the popup and clears the popup state. BuyItem checks connectivity and
 * coins, then either routes the player to the coin shop or sends an ItemBuy request;
 * OnItemBuySuccessed and OnItemBuyFailed handle the outcome. isTween blocks overlapping show,
 * close and buy calls while a tween runs, and isItem blocks further buys after a request until the
 * next close.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Callers set CurrentItem to an item ID before ShowPopup, because InitPopup reads it to pick texts
/// and sprites; the handled IDs are 2 to 8 and 15.
/// </summary>
public class ItemShopPopup : PopupSingleton<ItemShopPopup> {
    #region Public Variable
    // 팝업의 메인 GameObject
    public GameObject Switch;
    // 팝업의 Main GameObject
    public GameObject Main;
    // 팝업 애니메이션 중일 경우 중복해서 팝업 파괴적 애니메이션을 진행시키지 않기위한 체크
    public bool isTween = false;
    // 팝업 상단부 아이템 이름
    public Text ItemNameText;
    // 각 아이템 이미지
    public Sprite[] ItemImage;
    // 각 버튼의 코인 가격 텍스트
    public Text Item1CoinText;
    /// <summary>
    /// Coin texts receive bundle_N_price as a plain integer string; BuyItem compares the same
    /// fields with userInfo.coin.
    /// </summary>
    public Text Item2CoinText;
    public Text Item3CoinText;
    // 각 버튼의 무료 충전 개수 텍스트
    public Text Item1CntText;
    /// <summary>
    /// Count texts are prefixed with "X ", so a bundle_2_cnt of 5 shows as "X 5".
    /// </summary>
    public Text Item2CntText;
    public Text Item3CntText;
    // 2, 3번 버튼의 할인율 텍스트
    public Text Item2SaleText;
    /// <summary>
    /// Sale texts get the rate followed by a percent sign, so a bundle_3_sale_rate of 20 shows as
    /// "20%"; bundle 1 has no sale text.
    /// </summary>
    public Text Item3SaleText;
    // 각 버튼의 이미지. 우선 통일 시켜 놓았음
    public Image Item1Image;
    /// <summary>
    /// All three bundle images get the same sprite for a given item. For IDs 6 and 7, InitPopup
    /// skips SetNativeSize, so those images keep their current rect size.
    /// </summary>
    public Image Item2Image;
    public Image Item3Image;
    // 선택한 아이템의 종류를 구분짖기 위함
    public int CurrentItem;
    // 연출 시작 위치
    [Header("EarnItems")]
    public Transform[] fromPositions;

    // 구입한 아이템 인덱스 저장용.
    private int buyItemIndex = -1;
    #endregion

    #region Private Variable
    /// <summary>
    /// These are the fly targets for IDs 8, 6 and 7 in OnItemBuySuccessed. They are hidden from the
    /// Inspector and not assigned in this class, so they default to Vector3.zero.
    /// </summary>
    [HideInInspector]
    public Vector3 move3Pos, ufoPos, turtlePos;

    /// <summary>
    /// These are the fly targets chosen in OnItemBuySuccessed for IDs 2 to 5; for those IDs the
    /// popup closes before any earn effect plays.
    /// </summary>
    [Header("인게임 아이템 연출 도착 위치")]
    [SerializeField]
    public Vector3 PunchGunPos, DartPos, NetGunPos, ShufflePos;
    /// <summary>
    /// This is the fly target for ID 15; it is hidden from the Inspector and not assigned in this
    /// class.
    /// </summary>
    [HideInInspector]
    public Vector3 scissorsGunPos;

    [Header("STRING_ID")] // ID 변경할때 마다 스트링과 연동이 안되어 있을 가능성이 크다. 확인 바람
    [SerializeField] private string strID_Move_Name;
    [SerializeField] private string strID_UFO_Name;
    [SerializeField] private string strID_TURTLE_Name;
    [SerializeField] private string strID_PUNCH_Name;
    [SerializeField] private string strID_SHOVEL_Name;
    [SerializeField] private string strID_DART_Name;
    [SerializeField] private string strID_NETGUN_Name;
    /// <summary>
    /// This is the locale key for the title when CurrentItem is 15. InitPopup applies it after the
    /// dictionary lookup, which has no entry for 15.
    /// </summary>
    [SerializeField] private string strID_SCISSORS_Name;
    /// <summary>
    /// SetItemDescText fills this text. For an ID without a description key it is not updated and
    /// keeps its earlier text.
    /// </summary>
    [SerializeField] private Text txtItemDesc = null;

    /// <summary>
    /// Title locale keys indexed by CurrentItem; only IDs 2 to 8 have entries. For ID 15 InitPopup
    /// sets the title from strID_SCISSORS_Name instead, and for any other ID the title is left
    /// unchanged.
    /// </summary>
    private Dictionary<int, string> itemNameGlobalKey = new Dictionary<int, string> {
        {2, "Ingame_Item_Punch_Gun_Title"},
        {3, "Ingame_Item_Cross_Dart_Title"},
        {4, "Ingame_Item_Net_Gun_Title"},
        {5, "Ingame_Item_Dice_Title"},
        {6, "Popup_Title_Level_Start_Item_UFO"},
        {7, "Popup_Title_Level_Start_Item_Turtle"},
        {8, "Popup_Description_CM_Reward_Rocket"}
    };

    /// <summary>
    /// Description locale keys, using the same ID keys 2 to 8 as the title table.
    /// </summary>
    private Dictionary<int, string> itemDescGlobalKey = new Dictionary<int, string> {
        {2, "Ingame_Item_Punch_Gun_Explain"},
        {3, "Ingame_Description_Cross_Dart"},
        {4, "Ingame_Description_Net_Gun"},
        {5, "Ingame_Item_Dice_Explain"},
        {6, "Popup_Description_Item_UFO"},
        {7, "Popup_Description_Item_Turtle"},
        {8, "Popup_Description_Item_3Moves"}
    };
    #endregion

    /// <summary>
    /// BuyItem clears this just before ItemBuy is sent, and only TweenCompClose sets it again. So
    /// only one request goes out per opening, and later BuyItem calls return early until the popup
    /// closes.
    /// </summary>
    private bool isItem = true;

    /// <summary>
    /// The constructor is protected, so code outside the class and its subclasses cannot create the
    /// popup with new.
    /// </summary>
    protected ItemShopPopup() {
    }

    /// <summary>
    /// Looks up the description key for CurrentItem and passes it, with txtItemDesc, to
    /// LocaleManager. A missing key, as for ID 15, leaves the text untouched.
    /// </summary>
    void SetItemDescText() {
        string descKey;
        if (itemDescGlobalKey.TryGetValue(CurrentItem, out descKey))
        {
            LocaleManager.Instance.SetString(txtItemDesc, descKey);
        }
    }

    /// <summary>
    /// Resets buyItemIndex and sets the title and description. Each ID then picks a sprite index:
    /// 2→0, 3→1, 4→2, 5→3, 8→4, 6→5, 7→6, so ItemImage needs at least seven entries. Finally it
    /// copies the matching itemList entry into the price, count and sale texts.
    /// </summary>
    void InitPopup()
    {
        // With -1 here, an OnItemBuySuccessed that arrives without a BuyItem in this opening shows
        // no earn effect.
        buyItemIndex = -1;
        string nameKey;
        if (itemNameGlobalKey.TryGetValue(CurrentItem, out nameKey))
        {
            LocaleManager.Instance.SetString(ItemNameText, nameKey);
        }
        SetItemDescText();
        if (CurrentItem == 2)
        {
            Item1Image.sprite = ItemImage[0];
            Item2Image.sprite = ItemImage[0];
            Item3Image.sprite = ItemImage[0];
            Item1Image.SetNativeSize();
            Item2Image.SetNativeSize();
            Item3Image.SetNativeSize();
            // The scan does not break, so if several entries share the iid the last one wins. If
            // nothing matches, the texts keep the values from an earlier item.
            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = NetworkManager.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = NetworkManager.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = NetworkManager.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = NetworkManager.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = NetworkManager.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        else if (CurrentItem == 3)
        {
            Item1Image.sprite = ItemImage[1];
            Item2Image.sprite = ItemImage[1];
            Item3Image.sprite = ItemImage[1];
            Item1Image.SetNativeSize();
            Item2Image.SetNativeSize();
            Item3Image.SetNativeSize();
            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = NetworkManager.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = NetworkManager.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = NetworkManager.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = NetworkManager.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = NetworkManager.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        //NetGunOne, NetGunMany
        else if (CurrentItem == 4)
        {
            Item1Image.sprite = ItemImage[2];
            Item2Image.sprite = ItemImage[2];
            Item3Image.sprite = ItemImage[2];
            Item1Image.SetNativeSize();
            Item2Image.SetNativeSize();
            Item3Image.SetNativeSize();
            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = NetworkManager.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = NetworkManager.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = NetworkManager.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = NetworkManager.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = NetworkManager.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        //Suffle
        else if (CurrentItem == 5)
        {
            Item1Image.sprite = ItemImage[3];
            Item2Image.sprite = ItemImage[3];
            Item3Image.sprite = ItemImage[3];
            Item1Image.SetNativeSize();
            Item2Image.SetNativeSize();
            Item3Image.SetNativeSize();
            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = NetworkManager.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = NetworkManager.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = NetworkManager.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = NetworkManager.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = NetworkManager.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        //moves3
        else if (CurrentItem == 8)
        {
            Item1Image.sprite = ItemImage[4];
            Item2Image.sprite = ItemImage[4];
            Item3Image.sprite = ItemImage[4];
            Item1Image.SetNativeSize();
            Item2Image.SetNativeSize();
            Item3Image.SetNativeSize();
            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = NetworkManager.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = NetworkManager.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = NetworkManager.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = NetworkManager.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = NetworkManager.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        //ufo
        else if (CurrentItem == 6)
        {
            Item1Image.sprite = ItemImage[5];
            Item2Image.sprite = ItemImage[5];
            Item3Image.sprite = ItemImage[5];
            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = NetworkManager.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = NetworkManager.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = NetworkManager.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = NetworkManager.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = NetworkManager.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        //turtle
        else if (CurrentItem == 7)
        {
            Item1Image.sprite = ItemImage[6];
            Item2Image.sprite = ItemImage[6];
            Item3Image.sprite = ItemImage[6];
            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = NetworkManager.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = NetworkManager.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = NetworkManager.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = NetworkManager.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = NetworkManager.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
        else if(CurrentItem == 15)
        {
            // This overrides the title, because the name dictionary has no key 15 and the lookup
            // above left the previous title in place.
            LocaleManager.Instance.SetString(ItemNameText, strID_SCISSORS_Name);
            // ItemImage holds no scissors sprite, so the bundles show the scissors icon.
            Item1Image.sprite = ImageManager.Instance.GetIconImage(CurrentItem);
            Item2Image.sprite = ImageManager.Instance.GetIconImage(CurrentItem);
            Item3Image.sprite = ImageManager.Instance.GetIconImage(CurrentItem);
            Item1Image.SetNativeSize();
            Item2Image.SetNativeSize();
            Item3Image.SetNativeSize();
            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    Item1CoinText.text = NetworkManager.Instance.itemList[i].bundle_1_price.ToString();
                    Item2CoinText.text = NetworkManager.Instance.itemList[i].bundle_2_price.ToString();
                    Item3CoinText.text = NetworkManager.Instance.itemList[i].bundle_3_price.ToString();
                    Item1CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_1_cnt.ToString();
                    Item2CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_2_cnt.ToString();
                    Item3CntText.text = "X " + NetworkManager.Instance.itemList[i].bundle_3_cnt.ToString();
                    Item2SaleText.text = NetworkManager.Instance.itemList[i].bundle_2_sale_rate.ToString() + "%";
                    Item3SaleText.text = NetworkManager.Instance.itemList[i].bundle_3_sale_rate.ToString() + "%";
                }
            }
        }
    }
    
    /// <summary>
    /// Does nothing while a tween runs. Otherwise it turns on the shared popup blocker and records
    /// this popup in POPUP_STATE. It fills the contents through InitPopup before activating Switch,
    /// so the first visible frame already shows the current item, then starts the show tween with
    /// TweenComp as its callback.
    /// </summary>
    public void ShowPopup()
    {
        if (isTween)
        {
            return;
        }

        GameManager.Instance.popUpBlocker.SetActive(true);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.ITEM_SHOP_POPUP;
        InitPopup();
        isTween = true;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(TweenComp);
    }

    /// <summary>
    /// Callback of the show tween; clearing isTween allows Close and BuyItem to act again.
    /// </summary>
    public void TweenComp()
    {
        isTween = false;
    }

    /// <summary>
    /// Does nothing while a tween runs, so a second Close, or a Close during the show tween, has no
    /// effect. State is reset only when the close tween finishes and calls TweenCompClose.
    /// </summary>
    public void Close()
    {
        if (isTween)
        {
            return;
        }
        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);

    }

    /// <summary>
    /// Callback of the close tween. It re-enables buying, hides Switch and clears POPUP_STATE. The
    /// blocker is turned off only when POPUP_DEFINE.IsEmpty() returns true.
    /// </summary>
    public void TweenCompClose()
    {
        isTween = false;
        isItem = true;
        Switch.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;

        //플레이중에는 POPUP_STATE에 0이 들어가는 조건이 없다. 보이는건 하나도 없는데 popUpBlocker가 계속 켜진다. 그래서 강제로 끔.
        if (POPUP_DEFINE.IsEmpty())
        {
            GameManager.Instance.popUpBlocker.SetActive(false);
        }
    }

    /// <summary>
    /// idx is the tapped bundle number, 1 to 3, and the call is ignored while a tween runs or a
    /// request is pending. When offline, it closes and adds this popup and the connection-lost
    /// popup to POPUP_DEFINE. Otherwise it stores idx, checks the bundle price against
    /// userInfo.coin, and either opens the coin shop flow or sends ItemBuy.
    /// </summary>
    public void BuyItem(int idx)
    {
        if (!isItem || isTween)
        {
            return;
        }

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Close();
            POPUP_DEFINE.Add(POPUP_DEFINE.ITEM_SHOP_POPUP);
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP);
        }
        else
        {
            // This is stored before the coin check, so a coin-shop detour still leaves it set;
            // InitPopup resets it on the next ShowPopup.
            buyItemIndex = idx;
            int starterPackLocation;
            // IDs 6 to 8 use starter pack location 4 and every other ID uses 5. The same split
            // sets CoinShopLocation to 1 or 2 below.
            if(CurrentItem >= 6 && CurrentItem <= 8)//rocket 8
            {
                starterPackLocation = 4;
            }
            else
            {
                starterPackLocation = 5;
            }


            for (int i = 0; i < NetworkManager.Instance.itemList.Count; ++i)
            {
                if (NetworkManager.Instance.itemList[i].iid == CurrentItem)
                {
                    // If idx is not 1, 2 or 3, price stays -1. The coin check is then skipped and
                    // the request is sent with that idx.
                    int price = -1;
                    if (idx == 1)
                    {
                        price = NetworkManager.Instance.itemList[i].bundle_1_price;
                    }
                    else if(idx == 2)
                    {
                        price = NetworkManager.Instance.itemList[i].bundle_2_price;
                    }
                    else if (idx == 3)
                    {
                        price = NetworkManager.Instance.itemList[i].bundle_3_price;
                    }

                    // Example: with coin 120 and bundle_2_price 150 for idx 2, 120 < 150, so the
                    // coin shop path runs and no ItemBuy is sent. With coin 150 the condition is
                    // false and the purchase goes ahead.
                    if (price >=0 && NetworkManager.Instance.userInfo.coin < price)
                    {                        
                        // Close sets isTween, and this popup is added back to POPUP_DEFINE
                        // together with the coin shop popup.
                        Close();
                        POPUP_DEFINE.Add(POPUP_DEFINE.ITEM_SHOP_POPUP);
                        //AppEvent를 IAPWISDOM 팝업 startShow() 함수보다 먼저 보내야함
                        Dictionary<string, object> appEventPayload = new Dictionary<string, object>
                        {
                            { "FROM_WHERE", "InGame Item Shop Popup" },
                            { "PLAYER_LEVEL", NetworkManager.Instance.userInfo.game_level },
                            { "LEVEL", GameGlobalData.NowPlayLevel },
                            { "CURRENT_COINS", NetworkManager.Instance.userInfo.coin },
                            { "CURRENT_LIVES", NetworkManager.Instance.userInfo.life },
                            { "TARGET_ITEM", CurrentItem },
                            { "TARGET_PRICE", price }
                        };

                        if (CurrentItem >= 6 && CurrentItem <= 8)//rocket 8
                        {
                            GameGlobalData.CoinShopLocation = 1;
                        }
                        else
                        {
                            GameGlobalData.CoinShopLocation = 2;
                        }

                        // The same payload goes to both the package coin shop and the starter pack
                        // popup before CheckStarterPack runs with the location chosen above.
                        PackageCoinShop.Instance.setAppEventPayload(appEventPayload);

                        POPUP_DEFINE.Add(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);

                        InGameStarterPackPopup.Instance.setAppEventPayload(appEventPayload);

                        NetworkManager.Instance.CheckStarterPack(starterPackLocation);

                        // Returning here keeps isItem true, so the player can buy again after
                        // returning with more coins.
                        return;
                    }
                }
            }
            // This blocks repeat taps until TweenCompClose. The request carries the item ID, the
            // bundle number and the literal "normal".
            isItem = false;
            NetworkManager.Instance.ItemBuy(CurrentItem, idx, "normal");
        }
    }

    /// <summary>
    /// Maps CurrentItem to a goods type and a fly target. IDs 2 to 5 close at once with no effect.
    /// IDs 6, 7, 8 and 15 play the earn effect from the tapped bundle's fromPositions entry to the
    /// target, then close. Count and timing come from LocalDataManager's ItemShop entry and speeds
    /// from its ItemShop settings and GameConstant.
    /// </summary>
    public void OnItemBuySuccessed()
    {
        Goods.Type type = Goods.Type.NONE;
        // For IDs outside the switch, type stays NONE and no effect plays.
        Vector3 targetPos = this.transform.position;
        switch (CurrentItem)
        {
            case 2: //PunchGun
                type = Goods.Type.PUNCH_GUN;
                targetPos = PunchGunPos;
                break;
            case 3: //SandShovel
                type = Goods.Type.SAND_SHOVEL;
                targetPos = DartPos;
                break;
            case 4: //CrossDart
                type = Goods.Type.CROSS_DART;
                targetPos = NetGunPos;
                break;
            case 5: //NetGun
                type = Goods.Type.NET_GUN;
                targetPos = ShufflePos;
                break;
            case 6: //UFO
                type = Goods.Type.UFO;
                targetPos = ufoPos;
                break;
            case 7: //Turtle
                type = Goods.Type.TURTLE;
                targetPos = turtlePos;
                break;
            case 8: //moves3
                type = Goods.Type.MOVE_3;
                targetPos = move3Pos;
                break;
            case 15: //scissorsGun
                type = Goods.Type.SCISSORS;
                targetPos = scissorsGunPos;
                break;
        }

        if (CurrentItem >= 2 && CurrentItem <= 5)
        {
            Close();
            return;
        }

        // buyItemIndex is 1-based, so bundle 3 reads ItemShop[2] and fromPositions[2], and both
        // arrays need at least three entries. A value of -1 means no BuyItem since the last
        // InitPopup, so the effect is skipped.
        if (type != Goods.Type.NONE && buyItemIndex != -1)
        {
            GoodsEarnManager.Instance.ShowEarnEffect(transform, type, Singleton<LocalDataManager>.Instance.@var.ItemShop[buyItemIndex - 1].count, Singleton<LocalDataManager>.Instance.@var.ItemShopScaleInGame, fromPositions[buyItemIndex - 1].position, targetPos, Singleton<LocalDataManager>.Instance.@var.ItemShop[buyItemIndex - 1].time, GameConstant.EARN_GOODS_MOVE_AROUND_SPEED, Singleton<LocalDataManager>.Instance.@var.ItemShopMoveSpeed);
        }
        // If a tween is still running, this Close returns without closing the popup.
        Close();
    }

    /// <summary>
    /// Closes and queues this popup and popup 4; isItem stays false until the popup is closed.
    /// </summary>
    public void OnItemBuyFailed()
    {
        Close();
        POPUP_DEFINE.Add(POPUP_DEFINE.ITEM_SHOP_POPUP);
        POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);
    }
}
