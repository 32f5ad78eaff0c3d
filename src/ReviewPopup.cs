/*
 * Runs the rating popup in the lobby: it raises the lobby blocker, lets the player pick stars,
 * then either opens the store page to rate or queues the sorry popup when dismissed. isTween
 * guards every entry point during the show and close tweens. Each action sends an analytics code
 * through SendAppEventReviewPopup before closing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReviewPopup : PopupSingleton<ReviewPopup>
{
    [SerializeField]
    PopupTween popupTween;
	public GameObject Main;
	public GameObject Switch;
    public Button buttonRate;
    public GameObject finger;
    bool isTween;
    /// <summary>
    /// Star count starting at 1; it stays -1 until a star is clicked.
    /// </summary>
    int rate = -1;
    public System.Collections.Generic.List<GameObject> listStarts = new System.Collections.Generic.List<GameObject>();

    protected ReviewPopup()
    {
    }

    private void Initialize()
    {
    }

    public void ShowPopup()
    {
        if (isTween)
        {
            return;
        }

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_PLAY_REVIEW;

		Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);

		Singleton<FacebookManager>.Instance.SendAppEventReviewPopup("0");

        Initialize();

        isTween = true;

        this.Switch.SetActive(true);
        popupTween.ShowPopup(OnShowCompleted);
    }

    private void OnShowCompleted()
    {
        isTween = false;
    }

    /// <summary>
    /// index is 0-based: index 2 sets rate to 3 and shows stars 0 through 2. The first click also
    /// hides the pointer and reveals the rate button.
    /// </summary>
    public void OnStarClick(int index)
    {
        finger.SetActive(false);
        buttonRate.gameObject.SetActive(true);

        rate = index + 1;

        for (int i = 0; i < listStarts.Count; i++)
        {
            listStarts[i].SetActive(i <= index);
        }
    }

    /// <summary>
    /// Sets isTween so further taps are ignored while the store opens; OpenAppStore clears it again
    /// before closing.
    /// </summary>
    public void OnRateItClick()
    {
        if (isTween)
        {
            return;
        }

        isTween = true;

        OpenAppStore();
    }

    /// <summary>
    /// Clears isTween so ClosePopup is not blocked, and queues the sorry popup before closing, so
    /// OnCloseCompleted keeps the blocker up for it.
    /// </summary>
    private void OpenSorryPopup()
    {
        isTween = false;

        POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_SORRY);

        ClosePopup();
    }

    private void OpenAppStore()
    {
        // Cleared first, since ClosePopup returns early while isTween is set.
        isTween = false;

        Singleton<FacebookManager>.Instance.SendAppEventReviewPopup("2");
		Singleton<LocalDataManager>.Instance.SetWriteReviewState(GameConstant.REVIEW_STATE_WRITE_COMPLETE);


        // A platform flag picks which store link opens; the review state has already been marked
        // complete before either one opens.
        if (Singleton<Version_TP>.Instance.isAmazon)
        {
            Application.OpenURL("amzn://apps/android?p=com.dorteria.toyparty");
        }
        else
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.dorteria.toyparty");
        }

        ClosePopup();
    }

	public void OnCloseClick()
	{
        // Resets the lobby's stored rating before the dismissal is reported.
        Singleton<Lobby>.Instance.reviewRate = 0;

        Singleton<FacebookManager>.Instance.SendAppEventReviewPopup("1");

        OpenSorryPopup();
	}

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

		// The blocker stays up while a queued popup, such as the sorry popup, is waiting.
		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
		}
    }
}
