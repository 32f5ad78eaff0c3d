/*
 * Runs the follow-up popup after a declined review: it raises the lobby blocker and shows with a
 * tween, and each button reports an analytics code before closing. Choosing to give feedback also
 * marks the review as done and opens a customer support request, while the later and close buttons
 * send the same code.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReviewSorryPopup : PopupSingleton<ReviewSorryPopup>
{
    [SerializeField]
    PopupTween popupTween;
	public GameObject Main;
	public GameObject Switch;
    bool isTween;

    protected ReviewSorryPopup()
    {
    }

    public void ShowPopup()
    {
        if (isTween)
        {
            return;
        }

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_SORRY;

        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);

        isTween = true;

        this.Switch.SetActive(true);

        Singleton<FacebookManager>.Instance.SendAppEventReviewPopup("3");
        popupTween.ShowPopup(OnShowCompleted);
    }

    private void OnShowCompleted()
    {
        isTween = false;
    }

	public void OnLaterClick()
    {
        Singleton<FacebookManager>.Instance.SendAppEventReviewPopup("4");

        ClosePopup();
    }

	public void OnSureClick()
    {
        Singleton<FacebookManager>.Instance.SendAppEventReviewPopup("5");
		Singleton<LocalDataManager>.Instance.SetWriteReviewState(GameConstant.REVIEW_STATE_WRITE_COMPLETE);
		CustomerSupportManager.ShowSupportRequest();
		ClosePopup();
	}

	public void OnCloseClick()
	{
        Singleton<FacebookManager>.Instance.SendAppEventReviewPopup("4");

        ClosePopup();
	}

    /// <summary>
    /// Ignored while a tween runs, so a second tap during the close tween does nothing.
    /// </summary>
    private void ClosePopup()
    {
        if (isTween)
        {
            return;
        }

        isTween = true;

        popupTween.ClosePopup(OnCloseCompleted);
    }

    private void OnCloseCompleted()
    {
        isTween = false;

        this.Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;

        // The blocker is released only when no other popup is queued.
        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
        }
    }
}
