/*
 * Shows the entries of GameGlobalData.noticeInfo.listNoticeInfos one after another, starting at
 * noticeIndex. Each showing binds the UI, downloads the image and logs a shown event. OK asks the
 * server: on success the rewards are applied and the entry is removed, otherwise the index
 * advances. When a close tween ends, the popup reopens while noticeIndex is below the list count,
 * then resets the index to 0 once no entries remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class NoticePopup : PopupSingleton<NoticePopup> {
    [SerializeField] private GameObject Switch;
    [SerializeField] private PopupTween tween;
    [SerializeField] private UINoticePopup ui;

    private bool isTween;
    private int noticeIndex;
    private NoticeInfo_Json noticeInfo;
    private readonly Dictionary<string, object> appEventPayload = new Dictionary<string, object>();

    private Coroutine coroutineImageDownload;

    protected NoticePopup() {}

    public void ShowPopup() {
        if (isTween)
            return;

        POPUP_DEFINE.POPUP_STATE = 68;

        InitPopup();

        Switch.SetActive(true);
        GameUtils.ShowPopupBlocker(true);

        isTween = true;
        tween.ShowPopup(OnShowTweenCompleted);
    }


    private void InitPopup() {
        noticeInfo = GameGlobalData.noticeInfo.listNoticeInfos[noticeIndex];
        // A null entry is skipped by advancing the index and closing; the close completion then
        // opens the next entry if one remains.
        if (noticeInfo == null)
        {
            noticeIndex++;
            Close();
            return;
        }

	    ui.SetupUI(ref noticeInfo);

        // The same payload is reused for the shown, clicked and earned events of this notice.
        appEventPayload["CA_UID"] = Singleton<LocalDataManager>.Instance.GetCAUID();
        appEventPayload["NID"] = noticeInfo.nid;

	    ui.RefreshTexture();

	    ui.SetActiveLoading(true);
	    coroutineImageDownload = StartCoroutine(imageDownloader(noticeInfo.desc_img_src));

        ui.BtnOK.OnClickAsObservable()
            .First()
            .Subscribe(_ => OnOKClicked());

        Singleton<AppEventManager>.Instance.LogFacebookEvent("NOTICE_SHOWED_M", 0f, appEventPayload, true);
    }
    
    private IEnumerator imageDownloader(string url)
    {
        using (var www = new WWW(url))
        {
            yield return www;
            // The texture is set and loading hidden only on success; on an error or a missing
            // texture the loading indicator stays on.
            if (string.IsNullOrEmpty(www.error) && www.texture != null)
            {
                ui.SetTexture(www.texture);
                ui.SetActiveLoading(false);
            }
        }
    }
    
    private void OnOKClicked()
    {
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true, true);
        Singleton<AppEventManager>.Instance.LogFacebookEvent("NOTICE_CLICKED_M", 0f, appEventPayload, true);
        Singleton<NetworkManager>.Instance.ReqNotice(noticeInfo.nid)
            .Subscribe(result => {
            if (result) {
                HandleReward(noticeInfo.reward_1, noticeInfo.reward_1_num);
                HandleReward(noticeInfo.reward_2, noticeInfo.reward_2_num);
                HandleReward(noticeInfo.reward_3, noticeInfo.reward_3_num);

                // Removing the claimed entry shifts the next one into noticeIndex, so the index
                // stays put. With three notices, claiming the first leaves two, and index 0 then
                // shows the former second.
                GameGlobalData.noticeInfo.listNoticeInfos.RemoveAt(noticeIndex);
                Singleton<AppEventManager>.Instance.LogFacebookEvent("NOTICE_EARNED_M", 0f, appEventPayload, true);
            }
            else
            {
                noticeIndex++;
            }

            Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);

            Close();
        });
    }

    /// <summary>
    /// IDs 10 and 11 change the free-life fields and 13 the medal-buff fields; other IDs do nothing
    /// here. An active free life adds count to lastLifeTick, while an inactive one is started and
    /// count is added to freeFeedTime. An active medal buff adds count, while an inactive one is
    /// started with exactly count.
    /// </summary>
    private void HandleReward(int rewardID, int count)
    {
        if (rewardID == 10 || rewardID == 11)
        {
            if (Singleton<LifeManager>.Instance.isFreeLife == 1)
            {
                Singleton<LifeManager>.Instance.lastLifeTick += count;
            }
            else
            {
                Singleton<LifeManager>.Instance.InitLifeTick();
                Singleton<LifeManager>.Instance.isFreeLife = 1;
                Singleton<LifeManager>.Instance.freeFeedTime += count;
            }
        }
        else if (rewardID == 13)
        {
            if (Singleton<LifeManager>.Instance.isMedalBuff == 1)
            {
                Singleton<LifeManager>.Instance.medalBuffTime += count;
            }
            else
            {
                Singleton<LifeManager>.Instance.InitMedalTick();
                Singleton<LifeManager>.Instance.isMedalBuff = 1;
                Singleton<LifeManager>.Instance.medalBuffTime = count;
            }
        }
    }

    private void OnShowTweenCompleted()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween)
            return;

        // Stops a pending download so it cannot set a texture after the popup closes.
        if (coroutineImageDownload != null)
        {
            StopCoroutine(coroutineImageDownload);
        }

        isTween = true;
        tween.ClosePopup(OnCloseTweenCompleted);
    }

    private void OnCloseTweenCompleted()
    {
        // While entries remain, the popup reopens for noticeIndex instead of hiding.
        if (noticeIndex < GameGlobalData.noticeInfo.listNoticeInfos.Count)
        {
            isTween = false;
            ShowPopup();
            return;
        }

        noticeIndex = 0;

        POPUP_DEFINE.POPUP_STATE = 0;

        isTween = false;
        Switch.SetActive(false);

        if (POPUP_DEFINE.IsEmpty())
            GameUtils.ShowPopupBlocker(false);
    }
}
