/*
 * Builds the reward summary shown before continuing a quest and reports whether it needs to be
 * shown at all. IsNeedToShow runs InitPopup and caches the answer in needToShowValue; after that,
 * InitPopup returns the cached answer without rebuilding. InitPopup fills the medal reward row and
 * the booster step row, hides the quest item slots, and switches between the continue and keep
 * buttons by continueIndex. It then sizes the background by how many rows stay active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class QuestContinuePopup : PopupSingleton<QuestContinuePopup>
{
    public GameObject Switch;
    public GameObject Main;
    public bool isTween;

    public RectTransform resizableBG;
    public float[] heightByRow;

    public HorizontalLayoutGroup[]  aryHorizontalLayout;

    public GameObject[] aryQuestSlot;
    public Image[] aryImgQuestIcon;
    public Text[] aryTxtQuestNum;

    public Text txtQuestNumBuff;
    public GameObject goQuestMedalTag;
    public GameObject goQuestNumBuff;
    public Text txtQuestReard;

    public GameObject goContinueButton;
    public GameObject goKeepButton;

    public Text txtContinueCoin;

    public int continueIndex = 0;   //countinue 인 경우 1
    /// <summary>
    /// -1 means not yet decided, 1 means show and 0 means skip; only IsNeedToShow sets it.
    /// </summary>
    private int needToShowValue = -1;

    [Header("OneClearBooster")]
    public GameObject[]     aryBoosterStep;

    [Header("Champ League")]
    public GameObject ChampIcon;
    public GameObject CharacterIcon;
    public GameObject MedalIcon;

    private bool isInitialized;

    protected QuestContinuePopup()
    {
    }

    public bool IsNeedToShow()
    {
        bool result = InitPopup();

        if (result == true)
        {
            needToShowValue = 1;
        }
        else
        {
            needToShowValue = 0;
        }

        return result;
    }

    private bool InitPopup()
    {
        // The cache is used only after IsNeedToShow has stored a result and a first build has run.
        if (needToShowValue != -1 && isInitialized == true)
        {
            return needToShowValue == 1 ? true : false;
        }

        isInitialized = true;

        Singleton<GameManager>.Instance.CheckQuest();

        aryHorizontalLayout[0].gameObject.SetActive(true);

		// The continue price comes from bundle_1_price of the item with iid 1; if no such item
		// exists, the text keeps its previous value.
		if (Singleton<NetworkManager>.Instance.itemList.Find(item => item.iid == 1) != null)
		{
            txtContinueCoin.text = Singleton<NetworkManager>.Instance.itemList.Find(item => item.iid == 1).bundle_1_price.ToString();
        }

        goQuestNumBuff.SetActive(false);
        goQuestMedalTag.SetActive(false);

        txtQuestNumBuff.text = string.Empty;
        txtQuestReard.text = "0";

        bool isMedalQuestActive = false;

        int trophyIndex = Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelTrophy;

        // The medal row is only filled when league reward info exists.
        if (Singleton<NetworkManager>.Instance.leagueHonorPointInfo != null)
        {
            ChampIcon.SetActive(false);
            CharacterIcon.SetActive(true);
            MedalIcon.SetActive(true);

            // When the stored level equals the level being played, the reward for the last trophy
            // index is looked up. With the buff on, the bonus shown is half the reward under
            // integer division, so a reward of 7 shows "(+3)".
            if (Singleton<NetworkManager>.Instance.userInfo.game_level == GameGlobalData.NowPlayLevel)
            {	//레벨 업을 했다면 Next 레벨에 따른 보상을 설정한다. 
                if (trophyIndex != 0)
                {
                    var retValue = Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find(item => item.clear_type == trophyIndex);

                    if (retValue != null)
                    {
                        if (retValue.honor_point > 0)
                        {   //겟보상이 있음을 표시
                            isMedalQuestActive = true;
                        }

                        txtQuestReard.text = retValue.honor_point.ToString();

						if (Singleton<LifeManager>.Instance.isMedalBuff == Network_Define.STATE_MEDAL_BUFF.ON)
						{	//활성화된 이팩트 표시
							goQuestNumBuff.SetActive(true);
							goQuestMedalTag.SetActive(true);

							txtQuestNumBuff.text = "(+" + (retValue.honor_point / 2).ToString() + ")";
						}
					}
                }
            }
            else
            {
                // Otherwise any nonzero trophy index shows a fixed reward of 1, plus a bonus of
                // "(+1)" when the buff is on.
                if (trophyIndex != 0)
                {
                    //이 경우는 현재 레벨이 0일때인데  이미 레벨이 Up 되어 있다.
                    isMedalQuestActive = true;
                    txtQuestReard.text = "1";

                    if (Singleton<LifeManager>.Instance.isMedalBuff == Network_Define.STATE_MEDAL_BUFF.ON)
                    {	//활성화된 이팩트
                        goQuestNumBuff.SetActive(true);
                        goQuestMedalTag.SetActive(true);

                        txtQuestNumBuff.text = "(+1)";  //첫 레벨은 1개가 보상이다.
                    }
                }
            }
        }

        goContinueButton.SetActive(continueIndex == 1);
        goKeepButton.SetActive(continueIndex != 1);


		// No quest item slots are counted, so the loop below hides all three.
		int itemActiveCount = 0;

        aryHorizontalLayout[1].gameObject.SetActive(false);

        //퀘스트 보상이 없다면 
        if (!isMedalQuestActive && itemActiveCount == 0)
        {
            aryHorizontalLayout[0].gameObject.SetActive(false);
        }

        for (int i = itemActiveCount; i < 3; i++)
        {
            aryQuestSlot[i].gameObject.SetActive(false);
        }

        // The booster row shows only for an available, valid, non-treasure level with a step above
        // zero. Step N activates aryBoosterStep[N - 1], so step 2 shows index 1 and a step above 3
        // shows none.
        if (GameGlobalData.oneClearInfo.IsAvailable && GameGlobalData.oneClearInfo.IsValidLevel() && !GameGlobalData.isTreauseLevel && GameGlobalData.oneClearInfo.step.Value > 0)
        {
           aryHorizontalLayout[2].gameObject.SetActive(true);

            for (int i=0; i<3; ++i)
            {
                aryBoosterStep[i].SetActive(i == (GameGlobalData.oneClearInfo.step.Value - 1));
            }
        }
        else
        {
            aryHorizontalLayout[2].gameObject.SetActive(false);
        }

        // Counts the active rows across every layout, including row 1, which is always hidden
        // above.
        int activeCount = 0;

        for (int i = 0; i < aryHorizontalLayout.Length; i++)
        {
            if (aryHorizontalLayout[i].gameObject.activeSelf == true)
            {
                activeCount = activeCount + 1;
            }
        }

        // With no active row there is nothing to show, and the background is left unsized.
        if (activeCount == 0)
        {
            return false;
        }

        // The height is chosen by row count: two active rows use heightByRow[1].
        var sizeDelta = resizableBG.sizeDelta;
        sizeDelta.y = heightByRow[activeCount - 1];
        resizableBG.sizeDelta = sizeDelta;

        return true;
    }
}
