/*
 * Shows an explanation popup for one of two capsule kinds. ShowPopup fills the title and the pink
 * and blue descriptions with localized strings chosen by TYPE, then refreshes each label's font.
 * It shows the gold info block only for COIN, activates the blocker and the popup, and plays the
 * open tween without a callback. OnCloseClick plays the close tween, and its callback hides the
 * popup and the blocker.
 */
using UnityEngine;
using UnityEngine.UI;

using EasyMobile;

using Network;
using Network.Api;
using Network.RestApi;
using Network.Gateways;
using Network.Client;


public class GachaInfoPopup : PopupSingleton<GachaInfoPopup>
{
    public enum TYPE
    {
        FREE,   // 무료가챠 설명
        COIN,   // 코인가챠 설명
    }


    [SerializeField]
    private PopupTween tween;
    [SerializeField]
    private GameObject Switch;
    [SerializeField]
    private GameObject blocker;

    [Header("UI")]
    [SerializeField]
    private Text txtTitle;
    [SerializeField]
    private Text txtDescPink;
    [SerializeField]
    private Text txtDescBlue;

    [SerializeField]
    private GameObject goGoldInfo;

    /// <summary>
    /// Set while the close tween runs, so extra close clicks are ignored until the tween's callback
    /// resets it. Opening has no such guard.
    /// </summary>
    bool closing = false;

    protected GachaInfoPopup() { }

    /// <summary>
    /// 가챠 컨테이너 설명 팝업
    /// </summary>
    public void ShowPopup(TYPE type)
    {
        // Every value other than FREE takes the else branch and gets the coin texts.
        if (type == TYPE.FREE)
        {
            txtTitle.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Title_Free_Capsule_Explain");
            txtDescPink.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Capsule_Explain_07");
            txtDescBlue.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Capsule_Explain_08");
        }
        else
        {
            txtTitle.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Title_Coin_Capsule_Explain");
            txtDescPink.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Capsule_Explain_04");
            txtDescBlue.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Capsule_Explain_05");
        }


        Singleton<LocaleManager>.Instance.UpdateFont(txtTitle);
        Singleton<LocaleManager>.Instance.UpdateFont(txtDescPink);
        Singleton<LocaleManager>.Instance.UpdateFont(txtDescBlue);

        // The gold info block stays hidden for FREE.
        goGoldInfo.SetActive(type == TYPE.COIN);

        blocker.SetActive(true);
        Switch.SetActive(true);
        tween.ShowPopup(null);
    }

    public void OnCloseClick()
    {       
        if (closing) return;
        closing = true;
        // The flag reset and the two deactivations happen only in the completion callback, so the
        // popup stays visible and blocking until the tween finishes. The blocker is then turned
        // off without checking for other open popups.
        tween.ClosePopup(() =>
        {
            closing = false;

            Switch.SetActive(false);
            blocker.SetActive(false);
        }
            );    
    }
}
