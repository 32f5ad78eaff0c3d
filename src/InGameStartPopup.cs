/*
 * Shows the level start popup with the level's collection goals. ShowPopup reads the goals from
 * IngameDataStorage, enables the goal widget that matches the goal count, sets POPUP_STATE to 24
 * and tweens in. Close tweens out, and TweenCompClose hides the root and resets POPUP_STATE to 0.
 * isTween rejects show and close calls while a tween is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;


public class InGameStartPopup : PopupSingleton<InGameStartPopup>
{
    public GameObject Switch;
    public GameObject Main;
    private bool isTween;
    public Transform pivotBoosterAD;

    public GameObject Collect_1;
    public GameObject Collect_2;
    public GameObject Collect_3;
    public GameObject Collect_4;

    public GameObject ScoreObj;

    public Image col1;

    public Image col2_1;
    public Image col2_2;

    public Image col3_1;
    public Image col3_2;
    public Image col3_3;

    public Image col4_1;
    public Image col4_2;
    public Image col4_3;
    public Image col4_4;

    public Text colT1;

    public Text colT2_1;
    public Text colT2_2;

    public Text colT3_1;
    public Text colT3_2;
    public Text colT3_3;

    public Text colT4_1;
    public Text colT4_2;
    public Text colT4_3;
    public Text colT4_4;

    public Text ScoreGoalText;


    private bool isColorTile = false;

    [Header("Goal")]
    [SerializeField] private List<UISlideLevelStartGoalItem> GoalList = new List<UISlideLevelStartGoalItem>(4);

    protected InGameStartPopup() { }

    private void InitPopup(List<CollectObject> _collectList)
    {
    }
    private int GetSandTileCount()
    {
        return 0;
    }

    public void ShowPopup()
    {
        if (isTween)
            return;

        InitPopup(GameGlobalData.collectList);
        SetGoals();

        isTween = true;

        POPUP_DEFINE.POPUP_STATE = 24;

        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(TweenComp);
    }

    // 슬라이드 목표 설정
    private void SetGoals() {
        // 기존 목표 모두 비활성화 [시작]
        foreach (var item in GoalList) {
            item.gameObject.SetActive(false);
        }

        // 슬라이드에서 설정한 목표 수집
        var listSlideGoals = Singleton<IngameDataStorage>.Instance.collectGoals;
        // With no goals, all goal widgets stay hidden.
        if (listSlideGoals.Count == 0)
            return;

        // 목표 갯수에 따라 UI 셋팅 [시작]
        var goalItem = GoalList[listSlideGoals.Count - 1];
        // The chosen widget receives the whole goal list and lays out every goal itself.
        goalItem.SetData(listSlideGoals);
        goalItem.gameObject.SetActive(true);
        // 목표 갯수에 따라 UI 셋팅 [끝]
    }

    public void TweenComp()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween)
            return;

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = 0;

        if (POPUP_DEFINE.IsEmpty())
        {

        }
    }

}
