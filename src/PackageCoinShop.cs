/*
 * Runs the coin and package shop popup in the lobby or in game. On opening it clears the scroll
 * content and fills it in one of two layouts. The tier view comes from shopListInfo, with two
 * packages, three coin offers and a More button; the full view shows five packages and six coin
 * offers looked up in packageList and coinList. Pressing More rebuilds the list into the full
 * view. While the popup is open, a UniRx subscription keeps txtCoin in step with
 * userInfo.updateCoin, and Close disposes it. When the closing tween ends the content is
 * destroyed, and if a coin ad may be offered, the close callback goes to the ad popup instead of
 * running here.
 */
using CandyCoded.HapticFeedback;
using Coffee.UIEffects;
using DarkTonic.MasterAudio;
using PathologicalGames;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class PackageCoinShop : PopupSingleton<PackageCoinShop>
{
    public GameObject Switch;
    /// <summary>
    /// Set by ShowPopup and Close and cleared by the tween callbacks; guarded calls return while it
    /// is set.
    /// </summary>
    public bool isTween;

    private Dictionary<string, object> appEventPayload; // when popup open set this payload

    public GameObject PrefabItemsPackageItem;
    public GameObject PrefabItemsCoinItem;
    public GameObject PrefabItemsMoreButton;
    public GameObject Content;

    public List<GameObject> listObj = new List<GameObject>();

    /// <summary>
    /// One-shot request for the full layout: InitPopup reads it and resets it to false, so it must
    /// be set again before each ShowPopup that wants the full view.
    /// </summary>
    public bool isShowAll;
    /// <summary>
    /// True only after the More button's listener runs, so ShowAllPackageItem can tell a More tap
    /// from an open straight into the full view.
    /// </summary>
    private bool isAbleClickMorebutton;

    /// <summary>
    /// Callback passed to ShowPopup; TweenCompClose either runs it or hands it on to
    /// CoinShopADPopup.
    /// </summary>
    private System.Action OnCloseHandler;

    [SerializeField] private GameObject coinFrame;
    [SerializeField] private Text txtCoin;
    private IDisposable _coinObserver;

    protected PackageCoinShop() { }

    /// <summary>
    /// A null argument keeps the previous payload. Close sets it back to null, so a payload covers
    /// only the next open and close events.
    /// </summary>
    public void setAppEventPayload(Dictionary<string, object> p) {
        if (p != null) appEventPayload = p;
    }
    private void InitPopup()
    {
        // Both flags start false on every open; the full-view branch raises isShowAllPackageItem
        // again.
        isAbleClickMorebutton = false;
        GameGlobalData.isShowAllPackageItem = false;

        if (!isShowAll)
        {
            ShowTierPackageItem();
        }
        else
        {
            GameGlobalData.isShowAllPackageItem = true;
            ShowAllPackageItem();
            isShowAll = false;
        }
        AddCoinObserver();
        CoinTextVisibleControl();
    }

    /// <summary>
    /// Shows the coin frame in game and hides it in the lobby; any other scene leaves it as it was.
    /// </summary>
    private void CoinTextVisibleControl()
    {
        if(GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            coinFrame.SetActive(false);
        else if(GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            coinFrame.SetActive(true);
    }

    /// <summary>
    /// Writes the current coin count into updateCoin, then subscribes. A UniRx ReactiveProperty
    /// emits its current value to a new subscriber, so txtCoin is filled at once and on every later
    /// change. The subscription lasts until Close disposes it.
    /// </summary>
    private void AddCoinObserver()
    {
        //현재 보유한 코인 갯수
        int userCoin = Singleton<NetworkManager>.Instance.userInfo.coin;

        // UpdateCoin (코인 보유 개수 ReactiveProperty<int>) 갯수를 현재 보유한 코인 갯수로 수정
        Singleton<NetworkManager>.Instance.userInfo.updateCoin.Value = userCoin;

        // UpdateCoin 이 변경되면 코인 텍스트 변경
        _coinObserver = Singleton<NetworkManager>.Instance.userInfo.updateCoin.Subscribe(coin =>
        {
            txtCoin.text = ChshUtil.StringUtil.FormatNumber(coin);
        });

    }

    /// <summary>
    /// Local y of each package effect, picked by index: the loop position in the full view, and pid
    /// minus 12 in the tier view.
    /// </summary>
    float[] fxY = { 113.1f, 120f, 107.6f, 107.6f, 105.3f };

    private void ShowAllPackageItem()
    {
        // didClickMoreButton is set only when the user actually pressed More, not when the shop
        // opens directly in full view.
        if (isAbleClickMorebutton)
        {
            GameGlobalData.didClickMoreButton = true;
        }

        foreach (Transform child in Content.transform)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < 5; ++i)
        {

            GameObject res = Instantiate(PrefabItemsPackageItem);
            res.transform.SetParent(Content.transform, false);

            // Rows step down by 335 from 849: y = 849, 514, 179, -156, -491 for i = 0 to 4.
            res.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 849 + -335 * i);

            // Pool effects run in reverse: i = 0 gets FX_CoinPackage5 and i = 4 gets
            // FX_CoinPackage1, beside pids 16 down to 12.
            Transform tr = PoolManager.Pools["PoolManager_Goods"].Spawn("FX_CoinPackage" + (5 - i).ToString());
            tr.SetParent(res.transform); // 프리팹에 직접 넣어준 crash 리포트가 와서 코드로 바꿉니다.
            tr.localPosition = new Vector3(126.52f, fxY[i], -30f);

            // 프리팹 인게임에서 싸질타?
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            {
                // In game, the effect and its direct children are set to unit scale; in the lobby
                // the scale is left as spawned.
                tr.localScale = new Vector3(1f, 1f, 1f);

                foreach (Transform childTr in tr)
                {
                    childTr.localScale = new Vector3(1f, 1f, 1f);
                }
            }

            // Only the first row passes 2 as the second SetItem argument and the rest pass 0; the
            // third argument is the 1-based row. A missing pid passes Find's default value.
            if (i == 0)
            {
                res.GetComponent<PackageItem>().SetItem(Singleton<NetworkManager>.Instance.packageList.Find(delegate (PackageList_Json Item) {
                    return Item.pid == 16 - i;
                }), 2, i + 1);
            }
            else
            {
                res.GetComponent<PackageItem>().SetItem(Singleton<NetworkManager>.Instance.packageList.Find(delegate (PackageList_Json Item) {
                    return Item.pid == 16 - i;
                }), 0, i + 1);
            }
        }

        for (int i = 0; i < 6; ++i)
        {
            GameObject res = Instantiate(PrefabItemsCoinItem);
            res.transform.SetParent(Content.transform, false);

            // Coin rows start at -833 and step down by 102; cid 1 to 6 get 6 to 11 as the second
            // argument.
            res.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -833 - 102 * i);

            res.GetComponent<CoinItem>().SetItem(Singleton<NetworkManager>.Instance.coinList.Find(delegate (CoinList_Json Item) {
                return Item.cid == 1 + i;
            }), i + 6);
        }

        // The long list gets a 2300 height and a -614 y offset; the tier view resets both.
        Content.GetComponent<RectTransform>().anchoredPosition = new Vector2(4.31f, -614);
        Content.GetComponent<RectTransform>().sizeDelta = new Vector2(470f, 2300f);
    }

    private void ShowTierPackageItem()
    {
        foreach (Transform child in Content.transform)
        {
            Destroy(child.gameObject);
        }
        for (int k = 0; k < 2; ++k)
        {
            GameObject res = Instantiate(PrefabItemsPackageItem);
            res.transform.SetParent(Content.transform, false);

            res.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 230 + -335 * k);

            // The effect is chosen from the package pid: pid 14 gives fxIndex 2, the ++ makes
            // FX_CoinPackage3, and the later -- brings it back so fxY[2] is used. These lookups
            // expect a pid from 12 to 16.
            int fxIndex = Singleton<NetworkManager>.Instance.shopListInfo.shopPackageList[k].pid - 12;

            Transform tr = PoolManager.Pools["PoolManager_Goods"].Spawn("FX_CoinPackage" + (++fxIndex).ToString());
            tr.SetParent(res.transform); // crash

            // 프리팹 인게임에서 싸질타?
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            {
                tr.localScale = new Vector3(1f, 1f, 1f);

                foreach (Transform childTr in tr)
                {
                    childTr.localScale = new Vector3(1f, 1f, 1f);
                }
            }

            tr.localPosition = new Vector3(126.52f, fxY[--fxIndex], -30f);
            
            // The first tier package passes 1 as its second argument and the other passes 0, where
            // the full view uses 2 for its first row.
            if(k == 0)
                res.GetComponent<PackageItem>().SetItem(Singleton<NetworkManager>.Instance.shopListInfo.shopPackageList[k], 1, k + 1);
            else
                res.GetComponent<PackageItem>().SetItem(Singleton<NetworkManager>.Instance.shopListInfo.shopPackageList[k], 0, k + 1);
        }

        for (int k = 0; k < 3; ++k)
        {
            GameObject res = Instantiate(PrefabItemsCoinItem);
            res.transform.SetParent(Content.transform, false);

            res.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -446 - 102 * k);

            // Coin rows at -446, -548 and -650 take the first three shopCoinList entries, with 3
            // to 5 as the second argument.
            res.GetComponent<CoinItem>().SetItem(Singleton<NetworkManager>.Instance.shopListInfo.shopCoinList[k], k + 3);
        }

        GameObject res2 = Instantiate(PrefabItemsMoreButton);
        res2.transform.SetParent(Content.transform, false);
        res2.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -492);
        // Listeners are cleared before adding, so the button runs only this handler, which marks a
        // real More tap and rebuilds into the full view.
        res2.GetComponent<Button>().onClick.RemoveAllListeners();
        res2.GetComponent<Button>().onClick.AddListener(() => {
            isAbleClickMorebutton = true;
            ShowAllPackageItem();
        });

        Content.GetComponent<RectTransform>().anchoredPosition = new Vector2(4.31f, 0);
        Content.GetComponent<RectTransform>().sizeDelta = new Vector2(470f, 1f);
    }

    public void ShowPopup(System.Action OnClose = null)
    {
        if (isTween)
            return;

        // Each open replaces the stored close callback; passing none clears it.
        OnCloseHandler = OnClose;

        // Reset on every open; only ShowAllPackageItem after a More tap sets it.
        GameGlobalData.didClickMoreButton = false;

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.PACKAGE_COINSHOP_POPUP;

        Switch.SetActive(true);

        // The lobby uses its own popup blocker, UI depth 0 and the OPEN_COIN_SHOP event; any other
        // scene uses GameManager's blocker and OPEN_COIN_SHOP_INGAME.
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
            Singleton<Lobby>.Instance.SetTopUIDepth(0);

            Singleton<AppEventManager>.Instance.LogFirebaseEvent("OPEN_COIN_SHOP", appEventPayload, true);
        }
        else
        {
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
            Singleton<AppEventManager>.Instance.LogFirebaseEvent("OPEN_COIN_SHOP_INGAME", appEventPayload, true);
        }

        isTween = true;

        InitPopup();

        GetComponent<PopupTween>().ShowPopup(TweenComp);
    }

    private void TweenComp()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween)
            return;

        isTween = true;

        GetComponent<PopupTween>().ClosePopup(TweenCompClose);

        // The close event is logged when the tween starts, with this open's payload; the payload
        // is then dropped and the coin subscription ended.
        Singleton<AppEventManager>.Instance.LogFirebaseEvent("CLOSE_COIN_SHOP", appEventPayload, true);

        appEventPayload = null;

        _coinObserver.Dispose();

    }

    public void TweenCompClose()
    {
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
        isTween = false;

        foreach (Transform child in Content.transform)
        {
            Destroy(child.gameObject);
        }

        Switch.SetActive(false);



        // When a coin ad may be offered and none is waiting, the close callback moves to
        // CoinShopADPopup and the ad popup is queued. The local handler is nulled so the final
        // Invoke does nothing.
        if (IsADAvailable() && !Singleton<LifeManager>.Instance.isCoinADWaiting)
        {
            PopupSingleton<CoinShopADPopup>.Instance.OnCloseHandler = OnCloseHandler;
            OnCloseHandler = null;
            POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_AD_POPUP);
        }

        // Blockers come down only when no popup is queued; in the lobby the UI depth goes back to
        // 1 either way.
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            if (POPUP_DEFINE.IsEmpty())
            {
                Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
            }

            Singleton<Lobby>.Instance.SetTopUIDepth(1);
        }
        else
        {
            if (POPUP_DEFINE.IsEmpty())
            {
                Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
            }
        }

        OnCloseHandler?.Invoke();
    }

    /// <summary>
    /// Returns false at the first failed check: ads blocked, any past purchase, no server ad count
    /// left, account age or level not strictly above its threshold, or no ad loaded. With
    /// AD_For_Coin_UnlockLV at 10, level 10 is refused and level 11 passes.
    /// </summary>
    private bool IsADAvailable()
    {
        // AD가 차단 중이면 보여 주지 않는다.
        if (Singleton<AdManager>.Instance.IsAdBlocked()) return false;

        // 구매 기록이 있으면 보여주지 않는다.
        if (Singleton<NetworkManager>.Instance.userInfo.pay_count != 0) return false;

        // 서버에서 설정한 AD실행 불가인 경우
        if (Singleton<NetworkManager>.Instance.ad_coin_available_cnt <= 0) return false;

        if (Singleton<NetworkManager>.Instance.userInfo.reg_since_ago <= GameGlobalData.AD_For_Coin_SinceAgo) return false;

        if (Singleton<NetworkManager>.Instance.userInfo.game_level <= GameGlobalData.AD_For_Coin_UnlockLV) return false;

        // 광고가 로딩 되어 있지 않으면 배너를 보여 주지 않는다.
        if (!Singleton<AdManager>.Instance.IsAdLoaded()) return false;

        return true;
    }
}
