/*
 * Drives the stage mini map: a panel that slides along x following AnimationCurves, holding a
 * vertical list of stages with the highest at the top. Initialize must run before ShowMap. It
 * counts gold and crystal trophies per stage from the level rankings and star points, spawns up to
 * nine pooled slots, and gives the scroll rect the full stage count so GetReplaceObject can rebind
 * slots while scrolling. isPlayingAnim serialises showing, hiding and slot jumps, and
 * coroutineScroll marks an automatic scroll that blocks slot clicks until it ends. Button handlers
 * log an app event with the source and target stage, then hide the map.
 */
using DG.Tweening;
using PathologicalGames;

using System;
using System.Collections;
using System.Collections.Generic;
using Dorteria.GDPR;
using Dorteria.UnityEngine.UI.Ext;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;

public class MiniMap : Singleton<MiniMap> ,IEventDynamicScrollRect
{
    public GameObject @switch;

    public RectTransform map;
    public GameObject blocker;
    public GameObject goHomeButton;
    public AnimationCurve curveShow;
    public AnimationCurve curveHide;
    
    public DynamicScrollRectVertical dynamicScrollRect;

    /// <summary>
    /// Set while the map slides or a slot jump is handled; ShowMap, HideMap, OnHomeButtonClick and
    /// OnSlotMoveToClick return early while it is true.
    /// </summary>
    bool isPlayingAnim = false;

    public float height;
    public float heightSpacing;

    public RectTransform FrameBg;
    public RectTransform ContensBg;
    private List<GameObject> listSlots = new List<GameObject>();
    /// <summary>
    /// Per-stage counts indexed by stage minus one: levels with at least three stars, and levels
    /// with exactly four stars.
    /// </summary>
    private int[] arrayGoldTrophies;
    private int[] arrayCrystalTrophies;
    private int totalStage;
    private int playerLastStage;

    private Coroutine coroutineScroll;
    public float scrollToTime;
    public float scrollToSpeed;

    protected MiniMap() {}

    private void Awake()
    {
        // Starts hidden, with the panel placed at x = 400.
        @switch.SetActive(false);
        blocker.SetActive(false);
        map.anchoredPosition = new Vector2(400f, 0f);
    }

    public void Initialize()
    {
        totalStage = GameGlobalData.GameMaxStage;

        // Levels come in blocks of 15 per stage; a game_level of 31 gives (31 - 1) / 15 + 1 = 3.
        playerLastStage = (Singleton<NetworkManager>.Instance.userInfo.game_level - 1) / 15 + 1;
        var currentStage = Singleton<StageManager>.Instance.stageRectOcclusion.CurrentStage;

        arrayGoldTrophies = new int[totalStage];
        arrayCrystalTrophies = new int[totalStage];

        for (int i = 0, iCnt = GameDataManager.GameData.gameLevelRankingList.Count; i < iCnt; ++i)
        {
            var gameLevelInfo = GameDataManager.GameData.gameLevelRankingList[i];
            if (gameLevelInfo == null)
                continue;

            // Only levels up to GameMaxLevel count. The stage index here is zero-based, so gid 16
            // maps to index 1, the second stage.
            if (gameLevelInfo.gid <= GameGlobalData.GameMaxLevel)
            {
                int stage = (gameLevelInfo.gid - 1) / 15;
                if (gameLevelInfo.ranking == null)
                    continue;

                if(Singleton<NetworkManager>.Instance.userInfo == null)
                    continue;

                if (stage >= totalStage)
                    continue;

                // Three or more stars add a gold trophy; four stars also add a crystal trophy.
                int starCount = Singleton<GameDataManager>.Instance.GetStarPoint(gameLevelInfo.gid);
                if (starCount >= 3)
                    arrayGoldTrophies[stage]++;
                if (starCount == 4)
                    arrayCrystalTrophies[stage]++;
            }
        }

        int start = currentStage - 4;
        if (start < 1)
            start = 1;

        int end = start + 7;
        if (end > totalStage)
            end = totalStage;

        // Spawns at most nine slots for the top stages in descending order: with 20 stages, slot 0
        // is stage 20 and slot 8 is stage 12. With fewer than nine stages, one slot per stage is
        // spawned.
        for (int i = 0; i < 9; ++i)
        {
            var stageCnt = totalStage - i;
            if (stageCnt < 1)
                continue;

            var slot = PoolManager.Pools["PoolManager_Stage"].Spawn("MiniMapSlot");
            slot.SetParent(dynamicScrollRect.content.transform, false);

            var slotClass = slot.GetComponent<MiniMapSlot>();
            slotClass.Initialize(stageCnt, arrayGoldTrophies[stageCnt-1], arrayCrystalTrophies[stageCnt - 1], playerLastStage);

            listSlots.Add(slot.gameObject);
        }

        // The scroll rect is told there are totalStage rows while only the spawned objects exist,
        // and it recycles them through GetReplaceObject.
        dynamicScrollRect.Init(this, 0, listSlots, 0, arrayGoldTrophies.Length, height, heightSpacing, 1, 0f, 0f,
            height * 1.5f, false);
        
        // Starts at stage 1, which sits at the bottom of the descending list.
        JumpToStage(1);
    }

    private void ScrollToStage(int stage)
    {   
        // Clamps stage to 1..totalStage and replaces any scroll already running; coroutineScroll
        // is cleared again when the new scroll finishes.
        if(stage > totalStage) {
            stage = totalStage;
        }
        if(stage < 1) {
            stage = 1;
        }

        if(coroutineScroll != null) {
            StopCoroutine(coroutineScroll);
        }
        coroutineScroll = StartCoroutine(scrollTo(stage, () => {
            coroutineScroll = null;
        }));
    }
    private IEnumerator scrollTo(int stage, Action OnFinish) {        
        float elapsedTime = 0;
        Vector2 toPos = new Vector2(0, ((totalStage - stage) * height));
        // Each frame moves the content toward the target by the growing fraction elapsed /
        // scrollToTime, so motion eases out. Elapsed grows at scrollToSpeed times real time.
        // Vector2.Lerp clamps the fraction to 1, so the last frame lands on the target.
        while(elapsedTime < scrollToTime) {
            yield return null;
            elapsedTime += Time.deltaTime * scrollToSpeed;

            dynamicScrollRect.content.anchoredPosition = Vector2.Lerp(dynamicScrollRect.content.anchoredPosition, toPos, elapsedTime / scrollToTime);
        }

        if(OnFinish != null) {
            OnFinish();
        }
    }
    private void JumpToStage(int stage) {   
        if(stage > totalStage) {
            stage = totalStage;
        }
        if(stage < 1) {
            stage = 1;
        }
        
        // Offsets count down from the top: with 20 stages and a height of 100, stage 1 is at y
        // 1900 and stage 20 at y 0.
        dynamicScrollRect.content.anchoredPosition = new Vector2(0, ((totalStage - stage) * height));     
    }


    public GameObject GetReplaceObject(GameObject replaceObj, int index)
    {
        var slotClass = replaceObj.GetComponent<MiniMapSlot>();

        // Maps a row index back to a stage the same way the slots were spawned, with index 0 being
        // totalStage; index must lie in 0..totalStage-1 for the trophy lookup.
        var stageCnt = totalStage - index;
        slotClass.Initialize(stageCnt, arrayGoldTrophies[stageCnt - 1], arrayCrystalTrophies[stageCnt - 1], playerLastStage);
        return replaceObj;
    }


    bool firstScrolled = false;
    bool bOpenByContest = false;

    public void ShowMap(bool crystalContest = false) {
        if (isPlayingAnim)
            return;
        isPlayingAnim = true;
        @switch.SetActive(true);
        // Recomputed from current user info, so the lock frames reflect progress made since
        // Initialize.
        int currPosition = (Singleton<NetworkManager>.Instance.userInfo.game_level - 1) / 15 + 1;


        // The home button is hidden when the view already shows the player's own stage.
        if(Singleton<StageManager>.Instance.stageRectOcclusion.CurrentStage == playerLastStage) {
            goHomeButton.SetActive(false);
        } else {
            goHomeButton.SetActive(true);
        }

        bOpenByContest = crystalContest;
        // Opened from the crystal contest, the map jumps four stages above the first stage with
        // fewer than 15 crystal trophies. For example, index 2 (stage 3) gives 7, clamped to
        // totalStage; with every stage complete it jumps to currPosition. firstScrolled is set so
        // a later normal open does not auto-scroll.
        if (bOpenByContest)
        {
            firstScrolled = true;
            int jumpStage = currPosition;
            for (int i = 0; i < arrayCrystalTrophies.Length; i++)
            {
                if (arrayCrystalTrophies[i] < 15)
                {
                    jumpStage = i + 1 + 4;
                    break;
                }
            }
            JumpToStage(jumpStage);
        }
        else if (!firstScrolled)
        {
            firstScrolled = true;
            if(playerLastStage + 1 > 5) {
                ScrollToStage(currPosition + 1);
            }
        }

        // Refreshes the lock frames of the spawned slots only.
        for (int i = 0; i < listSlots.Count; ++i)
        {
            listSlots[i].GetComponent<MiniMapSlot>().UpdateLocked(currPosition);
        }

        blocker.SetActive(true);
        POPUP_DEFINE.POPUP_STATE = 47;

        StartCoroutine(mapMove(curveShow, () => { isPlayingAnim = false;}));
    }

    /// <summary>
    /// The blocker tap and the close button send the same event with sources "1" and "0"; the
    /// target is the current stage, or "HOME" when it equals the player's last stage.
    /// </summary>
    public void OnBlockerClick() {
        int currentStage = Singleton<StageManager>.Instance.stageRectOcclusion.CurrentStage;
        var toStage = currentStage.ToString();
        
        if(currentStage == playerLastStage) {
            toStage = "HOME";
        }

        Singleton<FacebookManager>.Instance.SendAppEventMiniMap(playerLastStage.ToString(), "1", toStage);
        HideMap();
    }
    public void OnCloseButtonClick()
    {
        int currentStage = Singleton<StageManager>.Instance.stageRectOcclusion.CurrentStage;

        var toStage = currentStage.ToString();
        if(currentStage == playerLastStage) {
            toStage = "HOME";
        }

        Singleton<FacebookManager>.Instance.SendAppEventMiniMap(playerLastStage.ToString(), "0", toStage);
        HideMap();
    }

    public void OnHomeButtonClick() {
        if(isPlayingAnim) {
            return;
        }
        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK);
        // Jumps to the player's own stage through the slot path, with isOnHome set.
        OnSlotMoveToClick(playerLastStage, true);
    }

    public void HideMap()
    {
        if (isPlayingAnim)
            return;
        isPlayingAnim = true;

        // Only when the hide curve ends are the panel and blocker hidden and POPUP_STATE reset to
        // 0.
        StartCoroutine(mapMove(curveHide, () => { 
            isPlayingAnim = false;
            @switch.SetActive(false);
            blocker.SetActive(false);
            POPUP_DEFINE.POPUP_STATE = 0;
        }));
    }

    /// <summary>
    /// Sets the panel's x to the curve's value at each frame's elapsed time until the last key's
    /// time, so curve values are positions themselves; OnFinish runs after the final frame.
    /// </summary>
    IEnumerator mapMove(AnimationCurve curve, Action OnFinish = null)
    {
        float finishTime = curve.keys[curve.length-1].time;
        float elapsedTime = 0;
        var pos = map.anchoredPosition;

        while(elapsedTime < finishTime) {
            elapsedTime += Time.deltaTime;
            yield return null;
            float value = curve.Evaluate(elapsedTime);
            pos.x = value;
            map.anchoredPosition = pos;
        }

        if(OnFinish != null) {
            OnFinish();
        }
    }

    /// <summary>
    /// Ignored during a slide or an automatic scroll. It jumps the stage view, logs source "2",
    /// and, when the map was opened from the contest, records the target.
    /// </summary>
    public void OnSlotMoveToClick(int targetStage, bool isOnHome = false)
    {
        if (isPlayingAnim) return;
        if (coroutineScroll != null) return;
        isPlayingAnim = true;
        Singleton<StageManager>.Instance.stageRectOcclusion.StopLerp();
        Singleton<StageManager>.Instance.JumpToStage(targetStage, isOnHome);

        string toStage = targetStage.ToString();
        if(targetStage == playerLastStage) {
            toStage = "HOME";
        }
        Singleton<FacebookManager>.Instance.SendAppEventMiniMap(playerLastStage.ToString(), "2", toStage);

        if (bOpenByContest)
        {
            GameGlobalData.crystalMiniMapStage = targetStage;
        }

        // Cleared just before HideMap, which would otherwise return early.
        isPlayingAnim = false;
        HideMap();
    }

    public void OnDragStart(BaseEventData eventData)
    {
        PointerEventData pointData = (PointerEventData)eventData;
        // Stores the pointer x so OnDraging can measure movement between drag events.
        prevDragPosX = pointData.position.x;
    }

    float prevDragPosX;

    public void OnDraging(BaseEventData eventData)
    {
        PointerEventData pointData = (PointerEventData)eventData;
        float diffPos = prevDragPosX - pointData.position.x;
        prevDragPosX = pointData.position.x;
        
    }


    public void OnDragEnd(BaseEventData eventData)
    {
        PointerEventData pointData = (PointerEventData)eventData;
    }
}
