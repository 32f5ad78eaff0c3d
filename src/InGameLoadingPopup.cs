/*
 * Shows the loading screen between scenes, and can first show an interstitial ad. ShowPopup calls
 * CheckInterstitialOnClose to set the close-interstitial flag, then uses up an ad count and shows
 * the ad. Only in the ad's callback, or right away when no ad is shown, does implShowPopup run.
 * implShowPopup shows a hard-level panel, or a tip panel chosen by InitPopup from the server
 * tooltip list. On restart it sends a game start request whose callback loads the Ingame scene;
 * otherwise a coroutine goes to the Lobby. State is shared through GameGlobalData flags and the
 * POPUP_DEFINE queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InGameLoadingPopup : PopupSingleton<InGameLoadingPopup>
{
	public GameObject Switch;

	public GameObject Main;

	/// <summary>
	/// Guards ShowPopup and Close against re-entry while a tween or load is running.
	/// </summary>
	private bool isTween;

	public GameObject goBGNormal;

	public GameObject goBGHard;

	public GameObject goBGCrown;

	/// <summary>
	/// Tip panels; a tip id n selects the element at index n minus 1.
	/// </summary>
	public GameObject[] roading;

	/// <summary>
	/// Hard-level panels, indexed by the HardLevelLoaderType value cast to int.
	/// </summary>
	public GameObject[] hardLevelLoadings;

	public GameObject ChampLoading;

	public GameObject ChampNoInternetLoading;

	private bool isNeedNet;

	private bool isfirst;

	/// <summary>
	/// When set, implShowPopup shows roading[loadIDx - 1] (loadIDx starts at 1) and runs Testdd
	/// instead of changing scenes.
	/// </summary>
	public bool isTest;

	public int loadIDx;

	public RectTransform loadingText;

	/// <summary>
	/// Reused on every InitPopup call and cleared at its start.
	/// </summary>
	private List<int> tipIds = new List<int>();

	protected InGameLoadingPopup()
	{
	}

	/// <summary>
	/// Parses a comma-separated level list such as "3,7,12" into {3,7,12}, skipping empty parts, so
	/// an empty string gives no levels. int.Parse throws on non-numeric parts.
	/// </summary>
	private int[] ParseLevels(string tmpS)
	{
		string[] parts = tmpS.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		int[] levels = new int[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			levels[i] = int.Parse(parts[i]);
		}
		return levels;
	}

	/// <summary>
	/// All panels are hidden first. Treasure shows a random one of the first six tip panels.
	/// Champion league shows an online or offline panel with the crown background. Otherwise,
	/// type-2 tips that list the current level are used first, then type-1 tips whose level range
	/// contains it, then a random panel.
	/// </summary>
	private void InitPopup(bool isTreasure = false, bool isChampLeague = false)
	{
		int tipId = 0;
		if (tipIds == null)
		{
			tipIds = new List<int>();
		}
		else
		{
			tipIds.Clear();
		}
		for (int i = 0; i < roading.Length; i++)
		{
			roading[i].SetActive(value: false);
		}
		for (int j = 0; j < hardLevelLoadings.Length; j++)
		{
			hardLevelLoadings[j].SetActive(value: false);
		}
		ChampLoading.SetActive(value: false);
		ChampNoInternetLoading.SetActive(value: false);
		goBGCrown.SetActive(value: false);
		if (isTreasure)
		{
			// Random.Range with ints excludes the upper bound, so this picks index 0 to 5.
			roading[UnityEngine.Random.Range(0, 6)].SetActive(value: true);
			return;
		}
		if (isChampLeague)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				ChampNoInternetLoading.SetActive(value: true);
			}
			else
			{
				ChampLoading.SetActive(value: true);
			}
			goBGCrown.SetActive(value: true);
			return;
		}
		for (int k = 0; k < Singleton<NetworkManager>.Instance.toolTipList.Count; k++)
		{
			if (Singleton<NetworkManager>.Instance.toolTipList[k].type != 2)
			{
				continue;
			}
			// For example, with NowPlayLevel 7, a tip with tid 4 and target_level "3,7,12" matches
			// and selects roading[3].
			int[] levels = ParseLevels(Singleton<NetworkManager>.Instance.toolTipList[k].target_level);
			foreach (int level in levels)
			{
				if (level == GameGlobalData.NowPlayLevel)
				{
					tipIds.Add(Singleton<NetworkManager>.Instance.toolTipList[k].tid);
				}
			}
		}
		if (tipIds.Count > 0)
		{
			// A single match is used directly; with several matches one is picked at random.
			if (tipIds.Count == 1)
			{
				tipId = tipIds[0];
			}
			else
			{
				int index = UnityEngine.Random.Range(0, tipIds.Count);
				tipId = tipIds[index];
			}
			if (tipId > roading.Length)
			{
				int max = 8;
				roading[UnityEngine.Random.Range(0, max)].SetActive(value: true);
			}
			else
			{
				roading[tipId - 1].SetActive(value: true);
			}
			return;
		}
		for (int m = 0; m < Singleton<NetworkManager>.Instance.toolTipList.Count; m++)
		{
			// Both bounds must be nonzero and inclusive; for example, more_level 10 and less_level
			// 20 match levels 10 through 20.
			if (Singleton<NetworkManager>.Instance.toolTipList[m].type == 1 && Singleton<NetworkManager>.Instance.toolTipList[m].more_level != 0 && Singleton<NetworkManager>.Instance.toolTipList[m].less_level != 0 && Singleton<NetworkManager>.Instance.toolTipList[m].more_level <= GameGlobalData.NowPlayLevel && Singleton<NetworkManager>.Instance.toolTipList[m].less_level >= GameGlobalData.NowPlayLevel)
			{
				tipIds.Add(Singleton<NetworkManager>.Instance.toolTipList[m].tid);
			}
		}
		if (tipIds.Count > 0)
		{
			if (tipIds.Count == 1)
			{
				tipId = tipIds[0];
			}
			else
			{
				int index2 = UnityEngine.Random.Range(0, tipIds.Count);
				tipId = tipIds[index2];
			}
			if (tipId > roading.Length - 1)
			{
				// The upper bound roading.Length is excluded, so any panel can be picked.
				roading[UnityEngine.Random.Range(0, roading.Length)].SetActive(value: true);
			}
			else
			{
				roading[tipId - 1].SetActive(value: true);
			}
			return;
		}
		roading[UnityEngine.Random.Range(0, roading.Length)].SetActive(value: true);
	}

	/// <summary>
	/// Clears the popup queue before loading Ingame so no queued popup carries into the new scene.
	/// </summary>
	private void StartCallback()
	{
		POPUP_DEFINE.Clear();
		SceneManager.LoadScene("Ingame");
	}

	/// <summary>
	/// A pending isShowInterStitial forces the flag on once and is then cleared. The flag is turned
	/// off when the feature is off (0), userInfo is null, the level is below the unlock level, or
	/// the country is empty or excluded. Otherwise the threshold is chosen by reg_since_ago, and -1
	/// disables it. With a threshold of 3 and a play count of 3 the flag is set; with a count of 2
	/// it keeps its earlier value.
	/// </summary>
	private void CheckInterstitialOnClose()
	{
		if (GameGlobalData.isShowInterStitial)
		{
			GameGlobalData.isShowInterStitial = false;
			GameGlobalData.ShowCloseInterstitial = true;
		}
		else if (GameGlobalData.ad_interstitial_play_use == 0)
		{
			Debug.Log("[TP_AD] Interstitial at play is off");
			GameGlobalData.ShowCloseInterstitial = false;
		}
		else if (Singleton<NetworkManager>.Instance.userInfo == null || Singleton<NetworkManager>.Instance.userInfo.game_level < GameGlobalData.ad_interstitial_play_unlock)
		{
			Debug.Log("[TP_AD] Interstitial not enough level");
			GameGlobalData.ShowCloseInterstitial = false;
		}
		else
		{
			string countryCode = Singleton<LocalDataManager>.Instance.GetCountryCode().ToLower();
			if (string.IsNullOrEmpty(countryCode) || GameGlobalData.listInterstitialExcludeCountryPlay.Contains(countryCode))
			{
				Debug.Log($"[TP_AD] Interstitial at play is exclude : {countryCode}");
				GameGlobalData.ShowCloseInterstitial = false;
			}
			else
			{
				int playCountThreshold = ((Singleton<NetworkManager>.Instance.userInfo.reg_since_ago < GameGlobalData.ad_interstitial_play_since) ? GameGlobalData.ad_interstitial_play_count_before : GameGlobalData.ad_interstitial_play_count_after);
				if (playCountThreshold != -1 && playCountThreshold <= GameGlobalData.currentInterstitialPlayCount)
				{
					GameGlobalData.ShowCloseInterstitial = true;
				}
			}
		}
	}

	/// <summary>
	/// An ad is shown only when an interstitial is ready and the close or quit flag is set with
	/// that count above 0. If both flags are set, quit wins. The loading screen is built only in
	/// the ad callback, after the watch is reported.
	/// </summary>
	public void ShowPopup(bool isRestart = false, bool isTreasure = false, bool isChampLeague = false)
	{
		if (!isTween)
		{
			isTween = true;
			POPUP_DEFINE.POPUP_STATE = (int)POPUP.LOADING;
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(value: true);
			bool isHardLevel = GameGlobalData.hardLevelLoaderType != HardLevelLoaderType.NONE;
			goBGNormal.SetActive(!isHardLevel);
			goBGHard.SetActive(isHardLevel);
			CheckInterstitialOnClose();
			if (Singleton<AdManager>.Instance.IsInterstitialReady() && ((GameGlobalData.ShowCloseInterstitial && Singleton<NetworkManager>.Instance.ad_game_play_available_cnt > 0) || (GameGlobalData.ShowQuitInterstitial && Singleton<NetworkManager>.Instance.ad_game_quit_available_cnt > 0)))
			{
				string sceneDesc = string.Empty;
				GameConstant.ADType type = GameConstant.ADType.NONE;
				if (GameGlobalData.ShowQuitInterstitial)
				{
					sceneDesc = "quit_game";
					GameGlobalData.ShowQuitInterstitial = false;
					if (Singleton<NetworkManager>.Instance.ad_game_quit_available_cnt != GameConstant.AD_UNLIMIT_VIEW_COUNT)
					{
						// Counts equal to AD_UNLIMIT_VIEW_COUNT are never decremented.
						Singleton<NetworkManager>.Instance.ad_game_quit_available_cnt--;
					}
					type = GameConstant.ADType.I_QUIT;
				}
				else if (GameGlobalData.ShowCloseInterstitial)
				{
					sceneDesc = "close_game";
					// The play counter restarts at 0 each time a close interstitial is shown.
					GameGlobalData.currentInterstitialPlayCount = 0;
					GameGlobalData.ShowCloseInterstitial = false;
					if (Singleton<NetworkManager>.Instance.ad_game_play_available_cnt != GameConstant.AD_UNLIMIT_VIEW_COUNT)
					{
						Singleton<NetworkManager>.Instance.ad_game_play_available_cnt--;
					}
					type = GameConstant.ADType.I_PLAY_2;
				}
				Singleton<NetworkManager>.Instance.Statistics_WatchingAD(type, GameConstant.ADActionType.IMPRESSION, GameGlobalData.NowPlayLevel);
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add("ca_scene", sceneDesc);
				Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_interstitial_requested", dictionary, true, true);
				Singleton<NetworkManager>.Instance.SendOurServerCount($"AD_INTERSTITIAL_0_REQUEST - {sceneDesc}", "0");
				Singleton<NetworkManager>.Instance.Statistics_WatchingAD(type, GameConstant.ADActionType.START, GameGlobalData.NowPlayLevel);
				Singleton<AdManager>.Instance.ShowInterstitial(sceneDesc, delegate
				{
					if (sceneDesc == "quit_game")
					{
						Singleton<NetworkManager>.Instance.WatchingInterstitialQuit();
					}
					else
					{
						Singleton<NetworkManager>.Instance.WatchingInterstitialPlay();
					}
					implShowPopup(isRestart, isTreasure, isChampLeague);
				});
			}
			else
			{
				implShowPopup(isRestart, isTreasure, isChampLeague);
			}
		}
	}

	/// <summary>
	/// Test mode, then champion league, then hard level, then the normal tip selection decide which
	/// panel is shown. A hard-level load shows the panel matching the loader type and then stores
	/// FAILED as the loader type.
	/// </summary>
	private void implShowPopup(bool isRestart, bool isTreasure = false, bool isChampLeague = false)
	{
		if (isTest)
		{
			for (int i = 0; i < roading.Length; i++)
			{
				roading[i].SetActive(value: false);
			}
			roading[loadIDx - 1].SetActive(value: true);
		}
		else if (isChampLeague)
		{
			InitPopup(isTreasure, isChampLeague);
		}
		else if (GameGlobalData.hardLevelLoaderType != HardLevelLoaderType.NONE)
		{
			for (int j = 0; j < roading.Length; j++)
			{
				roading[j].SetActive(value: false);
			}
			for (int k = 0; k < hardLevelLoadings.Length; k++)
			{
				hardLevelLoadings[k].SetActive(k == (int)GameGlobalData.hardLevelLoaderType);
			}
			GameGlobalData.SetHardLevelLoaderType(HardLevelLoaderType.FAILED);
		}
		else
		{
			InitPopup(isTreasure);
		}
		Switch.SetActive(value: true);
		// Three slots hold rocket, UFO and TNT; 0 marks a slot as unused, and each used item is
		// taken off the local item count. UFO is skipped while isUFOBuff is nonzero, and TNT while
		// isTurtleBuff is nonzero. For example, rocket and TNT with no turtle buff give
		// [ROCKET_IID, 0, TNT_IID].
		if (isRestart)
		{
			List<int> list = new List<int>();
			list.Add(0);
			list.Add(0);
			list.Add(0);
			if (GameGlobalData.UseStartItemRocket)
			{
				list[0] = GameDefine.START_ITEM_ROCKET_IID;
				Singleton<NetworkManager>.Instance.userInfo.myItemList.Find((MyItem_Json Item) => Item.iid == GameDefine.START_ITEM_ROCKET_IID).item_cnt--;
			}
			if (GameGlobalData.UseStartItemUFO && Singleton<LifeManager>.Instance.isUFOBuff == 0)
			{
				list[1] = GameDefine.START_ITEM_UFO_IID;
				Singleton<NetworkManager>.Instance.userInfo.myItemList.Find((MyItem_Json Item) => Item.iid == GameDefine.START_ITEM_UFO_IID).item_cnt--;
			}
			if (GameGlobalData.UseStartItemTNT && Singleton<LifeManager>.Instance.isTurtleBuff == 0)
			{
				list[2] = GameDefine.START_ITEM_TNT_IID;
				Singleton<NetworkManager>.Instance.userInfo.myItemList.Find((MyItem_Json Item) => Item.iid == GameDefine.START_ITEM_TNT_IID).item_cnt--;
			}
			// The level played now is a treasure level only when it starts as one (its result goes to game_end_tbox).
			GameGlobalData.isTreauseLevel = isTreasure;
			// Treasure levels start with NowPlayTreasureLevel through the tBox request; both
			// requests load Ingame in StartCallback.
			if (isTreasure)
			{
				Singleton<NetworkManager>.Instance.SendGameStarttBox(GameGlobalData.NowPlayTreasureLevel, list, StartCallback);
			}
			else
			{
				Singleton<NetworkManager>.Instance.SendGameStart(GameGlobalData.NowPlayLevel, list, StartCallback);
			}
		}
		else if (isTest)
		{
			StartCoroutine("Testdd");
		}
		else
		{
			StartCoroutine("GoToLobby");
		}
	}

	/// <summary>
	/// Clears the queue, waits four seconds, then hides the popup and resets the popup state, the
	/// item button flags and isTest, so the scene stays the same.
	/// </summary>
	private IEnumerator Testdd()
	{
		Singleton<GoodsEarnManager>.Instance.CancelEarnEffect();
		POPUP_DEFINE.Clear();
		yield return new WaitForSeconds(4f);
		POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;
		isTween = false;
		Switch.SetActive(value: false);
		Singleton<GameManager>.Instance.popUpBlocker.SetActive(value: false);
		Singleton<GlobalDataManager>.Instance.isDartButton = false;
		Singleton<GlobalDataManager>.Instance.isSapButton = false;
		Singleton<GlobalDataManager>.Instance.isPunchGunButton = false;
		Singleton<GlobalDataManager>.Instance.isNetButton = false;
		GameGlobalData.isUseInGameItem = false;
		isTest = false;
	}

	/// <summary>
	/// Waits 0.2 seconds after clearing the queue, resets the popup state and item button flags,
	/// and loads Lobby.
	/// </summary>
	private IEnumerator GoToLobby()
	{
		Singleton<GoodsEarnManager>.Instance.CancelEarnEffect();
		POPUP_DEFINE.Clear();
		yield return new WaitForSeconds(0.2f);
		POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;
		Singleton<GameManager>.Instance.popUpBlocker.SetActive(value: false);
		Singleton<GlobalDataManager>.Instance.isDartButton = false;
		Singleton<GlobalDataManager>.Instance.isSapButton = false;
		Singleton<GlobalDataManager>.Instance.isPunchGunButton = false;
		Singleton<GlobalDataManager>.Instance.isNetButton = false;
		GameGlobalData.isUseInGameItem = false;
		SceneManager.LoadScene("Lobby");
	}

	/// <summary>
	/// Clears the queue and item button flags, waits 0.4 seconds, and loads Ingame.
	/// </summary>
	private IEnumerator GoToGame()
	{
		POPUP_DEFINE.Clear();
		Singleton<GlobalDataManager>.Instance.isDartButton = false;
		Singleton<GlobalDataManager>.Instance.isSapButton = false;
		Singleton<GlobalDataManager>.Instance.isPunchGunButton = false;
		Singleton<GlobalDataManager>.Instance.isNetButton = false;
		GameGlobalData.isUseInGameItem = false;
		yield return new WaitForSeconds(0.4f);
		SceneManager.LoadScene("Ingame");
	}

	public void TweenComp()
	{
		isTween = false;
	}

	/// <summary>
	/// The blocker is removed at once; Main then slides to local y 900 over 0.5 seconds before
	/// TweenCompClose hides it.
	/// </summary>
	public void Close()
	{
		if (!isTween)
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(value: false);
			isTween = true;
			Main.transform.DOLocalMoveY(900f, 0.5f).OnComplete(TweenCompClose);
		}
	}

	public void TweenCompClose()
	{
		isTween = false;
		Switch.SetActive(value: false);
	}

	/// <summary>
	/// When LOADING is the current state, it is removed from the queue, and the state returns to
	/// NONE if nothing else is queued.
	/// </summary>
	private void OnDestroy()
	{
		if (POPUP_DEFINE.GetNowPopupState() == (int)POPUP.LOADING)
		{
			POPUP_DEFINE.Remove((int)POPUP.LOADING);
			if (POPUP_DEFINE.IsEmpty())
			{
				POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;
			}
		}
	}
}
