using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby scene: its top bar (coins, lives), the blockers the lobby popups switch, and the lobby's
/// popup dispatcher. Like IngamePopUpChecker in game, it opens one queued popup (POPUP_DEFINE) whenever
/// none is on screen, and the back key closes the popup on screen (or opens the quit popup).
/// </summary>
public class Lobby : Singleton<Lobby>
{
	private const string VIEW_COUNT_KEY = "PopupViewCount";
	private const string TBOX_OPEN_KEY = "TboxOpenShown";

	public GameObject PopupBlocker;
	public GameObject LoadingBlocker;
	public GameObject LoadingTextAni;
	public GameObject CheatGameObj;
	public GameObject TreasureMapObject;
	public GameObject TreasureBoxButton;
	public GameObject GachaTutorialObject;
	public Button leagueButton;
	public Text medalAniText;
	public Transform CoinPos;
	public Transform HeartPos;
	public Canvas TopUICanvas;
	public Text txtCoin;
	public Text txtLife;
	public Text txtLifeTime;
	public Image imgCoinGlow;
	public Image imgHeartGlow;
	public Image imgMedalGlow;

	public int remainTime;
	public int reviewRate;

	private static bool entryPopupsQueued;
	private static bool reviewQueued;

	protected Lobby() { }

	public bool IsActiveGachaTutorial
	{
		get { return GachaTutorialObject != null && GachaTutorialObject.activeSelf; }
	}

	private void Awake()
	{
		GameGlobalData.CURRENT_SCENE = GameGlobalData.LOBBY_SCENE;
		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
		// A Facebook login from the lobby reloads it; the success popup then waits in the queue.
		if (Singleton<FacebookManager>.Instance.lobbyLoginPending)
		{
			Singleton<FacebookManager>.Instance.lobbyLoginPending = false;
			if (Singleton<FacebookManager>.Instance.isFBLogin)
				POPUP_DEFINE.Add(PopupList.PopupIndex.FBLOGINSUC);
		}
		// The treasure box button shows once the server's treasure levels arrive (CheckTbox).
		Singleton<NetworkManager>.Instance.SendCheckTreasure();
	}

	/// <summary>Asks for the gacha state the gacha popup shows; the mini map fills its stage slots once the
	/// map (StageManager.Start) is laid out.</summary>
	private IEnumerator Start()
	{
		Singleton<NetworkManager>.Instance.GetGachaStatus();
		yield return null;
		MiniMap miniMap = FindObjectOfType<MiniMap>(true);
		if (miniMap != null && Singleton<NetworkManager>.Instance.userInfo != null)
			miniMap.Initialize();
	}

	private void Update()
	{
		RefreshTopUI();

		// The treasure open popup's OK: the treasure map shows, then the box's rewards it queued.
		if (GameGlobalData.isTreasureMap && !POPUP_DEFINE.IsDisplayed())
		{
			GameGlobalData.isTreasureMap = false;
			PopupSingleton<LoadingPopup>.Instance.ShowPopup(false, true);
		}

		if (!POPUP_DEFINE.IsDisplayed() && !POPUP_DEFINE.IsEmpty())
			ShowQueuedPopup(POPUP_DEFINE.GetNextPopup());

		//KeyCode.Escape is Android back key code
		if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<NetworkManager>.Instance.isNetWorking)
		{
			if (POPUP_DEFINE.IsDisplayed())
				Singleton<PopupManager>.Instance.ClosePopup(POPUP_DEFINE.GetNowPopupState());
			else
				PopupSingleton<QuitPopup>.Instance.ShowPopup();
		}
	}

	private void RefreshTopUI()
	{
		UserInfo_Jons userInfo = Singleton<NetworkManager>.Instance.userInfo;
		if (txtCoin != null && userInfo != null)
			txtCoin.text = userInfo.coin.ToString();
		if (txtLife != null)
			txtLife.text = Singleton<LifeManager>.Instance.life.ToString();
		if (txtLifeTime != null)
			txtLifeTime.text = Singleton<LifeManager>.Instance.RefreshLifeTime();
	}

	/// <summary>Opens the popup taken from the queue. Ids without a lobby popup are dropped.</summary>
	private void ShowQueuedPopup(int popup)
	{
		switch (popup)
		{
			case POPUP_DEFINE.LEVEL_INFO_POPUP:
				if (GameGlobalData.NowPlayLevel == 0)
					GameGlobalData.NowPlayLevel = Singleton<NetworkManager>.Instance.userInfo.game_level;
				PopupSingleton<LevelInfoPopup>.Instance.ShowPopup(GameGlobalData.NowPlayLevel);
				break;
			case (int)POPUP.GAMESTART:
				// The level the player is at; when the level info is queued as well it opens by itself.
				if (!POPUP_DEFINE.IsContain(POPUP_DEFINE.LEVEL_INFO_POPUP))
					GameStart(Singleton<NetworkManager>.Instance.userInfo.game_level);
				break;
			case POPUP_DEFINE.PACKAGE_COINSHOP_POPUP:
				// Popups that must come before the coin shop are pushed first; the shop follows them.
				if (GameGlobalData.showBeforeCoinshop.IsBeforePopupExist() && !GameGlobalData.showBeforeCoinshop.IsBeforePopupsPushed)
				{
					GameGlobalData.showBeforeCoinshop.PushBeforePopups();
				}
				else
				{
					GameGlobalData.showBeforeCoinshop.ResetPushBeforePopupFlag();
					PopupSingleton<PackageCoinShop>.Instance.ShowPopup();
				}
				break;
			case POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP: PopupSingleton<InGameConnectionLostPopup>.Instance.ShowPopup(); break;
			case (int)POPUP.LIFE_SHOP: PopupSingleton<LifeShopPopup>.Instance.ShowPopup(); break;
			case (int)POPUP_DEFINE.ORDER.ITEM_SHOP: PopupSingleton<LobbyItemShopPopup>.Instance.ShowPopup(); break;
			case (int)POPUP_DEFINE.ORDER.COIN_RECOMMEND: PopupSingleton<LobbyItemRecommedPopup>.Instance.ShowPopup(); break;
			case (int)POPUP.MESSAGE_SHOP: PopupSingleton<MessagePopup>.Instance.ShowPopup(); break;
			case 11: PopupSingleton<OptionPopup>.Instance.ShowPopup(); break;
			case RankingPopup.RANKING_POPUP: PopupSingleton<RankingPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.ASK_LIFE_POPUP: PopupSingleton<AskLifePopup>.Instance.ShowPopup(); break;
			case PopupList.PopupIndex.FREELIFE: PopupSingleton<FreeLifePopup>.Instance.ShowPopup(); break;
			case (int)POPUP.LIFE_FULL: PopupSingleton<LifeFullPopup>.Instance.ShowPopup(); break;
			case PopupList.PopupIndex.FBLOGINSUC: PopupSingleton<FBLoginSuccessPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.INGAME_STARTERPACK_POPUP:
				if (!GameUtils.IgnoreStartPack())
					PopupSingleton<StarterPackPopup>.Instance.ShowPopup();
				break;
			case QuestPopup.QUEST_POPUP: PopupSingleton<QuestPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.POPUP_TYPE.SHARE_REWARD_POPUP: PopupSingleton<ShareRewardPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.POPUP_TYPE.SHARE_INTRO_POPUP: PopupSingleton<ShareIntroPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.AD_REWARD_POPUP: PopupSingleton<AdRewardPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.AD_EXHAUSTED_POPUP: PopupSingleton<AdExhaustedPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.POPUP_PLAY_REVIEW: PopupSingleton<ReviewPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.POPUP_SORRY: PopupSingleton<ReviewSorryPopup>.Instance.ShowPopup(); break;
			case (int)POPUP_NUMBER.CONTEST: PopupSingleton<TrophyContestPopup>.Instance.ShowPopup(); break;
			case (int)POPUP_NUMBER.TREASURE_OPEN: PopupSingleton<TreasureOpenPopup>.Instance.ShowPopup(); break;
			case (int)POPUP_NUMBER.TREASURE_END: PopupSingleton<TreasureEndPopup>.Instance.ShowPopup(); break;
			case (int)POPUP_NUMBER.TREASURE_REWARD: PopupSingleton<TreasureRewardInfoPopup>.Instance.ShowPopup(); break;
			case (int)POPUP_NUMBER.PLAY_TREASURPOPUP: PlayTreasureLevel(); break;
			case AwsChallengeRewardPopup.AWS_CHALLENGE_REWARD_POPUP: PopupSingleton<AwsChallengeRewardPopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.COIN_SHOP_AD_POPUP: PopupSingleton<CoinShopADPopup>.Instance.ShowPopup(); break;
			case 65: PopupSingleton<MothersDayWelcomePopup>.Instance.ShowPopup(); break;
			case 68: PopupSingleton<NoticePopup>.Instance.ShowPopup(); break;
			case POPUP_DEFINE.ASK_PUSH_POPUP: PopupSingleton<AskPushPopup>.Instance.ShowPopup(); break;
			case 71: PopupSingleton<GachaPopup>.Instance.ShowPopup(); break;
			default:
				Debug.Log("Lobby: no lobby popup for id " + popup);
				break;
		}
	}

	/// <summary>Opens the level info popup of level gid (a level ball was tapped, or the next level after a clear).
	/// After a clear the review prompt comes first, once a start, until the review is written.</summary>
	public void GameStart(int gid, bool firstSessionLoginNpcPop = false, bool levelPassOn = false)
	{
		GameGlobalData.NowPlayLevel = gid;
		if (levelPassOn && !reviewQueued && Singleton<LocalDataManager>.Instance.GetWriteReviewState() != GameConstant.REVIEW_STATE_WRITE_COMPLETE)
		{
			reviewQueued = true;
			POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
			POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_PLAY_REVIEW);
		}
		else if (POPUP_DEFINE.IsDisplayed())
			POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
		else
			PopupSingleton<LevelInfoPopup>.Instance.ShowPopup(gid);
	}

	/// <summary>
	/// Back in the lobby after a level (or after login): queues the notices and the welcome-back reward
	/// once per session; the dispatcher then shows them.
	/// </summary>
	public void StartLevelEndPopupSequence()
	{
		if (entryPopupsQueued)
			return;
		entryPopupsQueued = true;
		var welcomeback = Singleton<NetworkManager>.Instance.welcomeback;
		if (welcomeback != null && welcomeback.reward_1_num > 0)
			POPUP_DEFINE.Add(65);
		if (GameGlobalData.noticeInfo.listNoticeInfos.Count > 0)
			POPUP_DEFINE.Add(68);
	}

	/// <summary>The top bar's heart: full lives (or unlimited) show the life-full popup, else the life shop.</summary>
	public void OnClickLifeButton()
	{
		LifeManager lives = Singleton<LifeManager>.Instance;
		POPUP_DEFINE.Add(lives.life >= LifeManager.MAX_LIFE || lives.isFreeLife == 1 ? (int)POPUP.LIFE_FULL : (int)POPUP.LIFE_SHOP);
	}

	/// <summary>Top bar above (1, 6) or below (0) the popups.</summary>
	public void SetTopUIDepth(int depth)
	{
		if (TopUICanvas != null)
			TopUICanvas.sortingOrder = depth;
	}

	public void DecreaseViewCount(int popupName)
	{
		PopupViewCountList views = JsonUtility.FromJson<PopupViewCountList>(PlayerPrefs.GetString(VIEW_COUNT_KEY, "{\"list\":[]}"));
		PopupViewCount view = views.list.Find(v => v.name == popupName);
		if (view == null || view.count <= 0)
			return;
		view.count--;
		PlayerPrefs.SetString(VIEW_COUNT_KEY, JsonUtility.ToJson(views));
	}

	public bool IsAcceptedGDPR()
	{
		return PlayerPrefs.GetInt(CoppaGDPRChecker.SavePPKey, 0) == 1;
	}

	public void SaveAceptedPP()
	{
		PlayerPrefs.SetInt(CoppaGDPRChecker.SavePPKey, 1);
	}

	/// <summary>The treasure box button shows while the server has treasure levels.</summary>
	public void CheckTbox()
	{
		var levels = Singleton<NetworkManager>.Instance.tBoxlevelInfoList;
		if (TreasureBoxButton != null)
			TreasureBoxButton.SetActive(levels != null && levels.Count > 0);
		// A box the server opens after the last one seen is announced once (by its tbox_id); the box found
		// at the first check is already open.
		int tboxID = Singleton<NetworkManager>.Instance.tboxID;
		if (levels != null && levels.Count > 0 && PlayerPrefs.GetInt(TBOX_OPEN_KEY, tboxID) != tboxID)
			POPUP_DEFINE.Add((int)POPUP_NUMBER.TREASURE_OPEN);
		PlayerPrefs.SetInt(TBOX_OPEN_KEY, tboxID);
	}

	/// <summary>The treasure box button: opens the treasure rewards, which then lead to the treasure level.</summary>
	public void CilckTreasureBoxButton()
	{
		// The next box's rewards: box 5 until treasure level 5 is cleared, then box 10.
		PopupSingleton<TreasureRewardInfoPopup>.Instance.showIndex = Singleton<NetworkManager>.Instance.userInfo.game_level_tbox <= 5 ? 0 : 1;
		POPUP_DEFINE.Add((int)POPUP_NUMBER.TREASURE_REWARD);
	}

	public void ActiveTreasureMap(bool active)
	{
		TreasureMapObject.SetActive(active);
	}

	private void PlayTreasureLevel()
	{
		if (Singleton<LifeManager>.Instance.life > 0 || Singleton<LifeManager>.Instance.isFreeLife == 1)
		{
			Singleton<LifeManager>.Instance.RemoveOneLife();
			GameGlobalData.isTreauseLevel = true; // as LevelInfoPopup clears it for a normal level
			PopupSingleton<LoadingPopup>.Instance.ShowPopup(true, false, false);
		}
		else
		{
			POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
		}
	}

	/// <summary>The gacha tutorial shows after gacha info when the server says the player has not drawn yet.</summary>
	public void CheckGachaTutorial()
	{
		SetActiveGachaTutorial(Singleton<NetworkManager>.Instance.is_tutorial == 1);
	}

	public void SetActiveGachaTutorial(bool active)
	{
		if (GachaTutorialObject != null)
			GachaTutorialObject.SetActive(active);
	}

	public void CoinAlphaInEffect(float alpha) { SetGlow(imgCoinGlow, alpha); }
	public void CoinAlphaOutEffect() { FadeGlow(imgCoinGlow); }
	public void HeartAlphaInEffect(float alpha) { SetGlow(imgHeartGlow, alpha); }
	public void HeartAlphaOutEffect() { FadeGlow(imgHeartGlow); }
	public void MedalAlphaInEffect(float alpha) { SetGlow(imgMedalGlow, alpha); }
	public void MedalAlphaOutEffect() { FadeGlow(imgMedalGlow); }

	private static void SetGlow(Image glow, float alpha)
	{
		if (glow == null)
			return;
		Color c = glow.color;
		c.a = alpha;
		glow.color = c;
	}

	private void FadeGlow(Image glow)
	{
		if (glow != null)
			StartCoroutine(FadeOut(glow, 0.3f));
	}

	private IEnumerator FadeOut(Image glow, float time)
	{
		float start = glow.color.a;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			SetGlow(glow, Mathf.Lerp(start, 0f, t / time));
			yield return null;
		}
		SetGlow(glow, 0f);
	}
}
