/*
 * Shows a loading screen before the game scene starts. ShowPopup picks the background and one
 * loading image (test index, hard-level image, or the tooltip choice made in InitPopup), takes
 * selected start items out of the local item list, and sends the game start request. The request's
 * callback clears the popup queue and loads the Ingame scene. The treasure-map path instead
 * toggles the lobby treasure map on a timer and closes itself without any request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPopup : PopupSingleton<LoadingPopup> {
	public GameObject Switch, Main;
	private bool isTween;

	public GameObject goBGNormal;
	public GameObject goBGHard;
	public GameObject goBGCrown;
	public GameObject[] roading;

	public GameObject TreausreLoading;

	public GameObject[] hardLevelLoadings;

	public GameObject ChampLoading;
	public GameObject ChampNoInternetLoading;

	public bool isTest;
	public int testnum;


	public RectTransform loadingText;

	/// <summary>
	/// Tooltip ids matched to the current level; cleared and refilled on each InitPopup.
	/// </summary>
	List<int> tipIds = new List<int>();

	protected LoadingPopup () {}


	/// <summary>
	/// Splits a comma list of levels into ints, skipping empty entries; int.Parse throws on any non-numeric entry.
	/// </summary>
	int[] ParseLevels(string tmpS){	// 스트링으로 받아온걸 리스트로 변환
		// For example, "3,,7," gives {3, 7}.
		string[] tmp = tmpS.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		int[] dest = new int[tmp.Length];

		for (int i = 0; i < tmp.Length; i++) {
			dest[i] = int.Parse(tmp[i]);
		}

		return dest;
	}

	/// <summary>
	/// Hides every loading image and both champ objects first, so only the single choice made below
	/// stays on.
	/// </summary>
	void InitPopup(bool isTreasure = false, bool isChampLeague = false) {
		int tmpIndex = 0;
		
		if (tipIds == null) {
			tipIds = new List<int>();
		} else {
			tipIds.Clear();
		}

		
		for(int i = 0; i < roading.Length; i++) {
			roading[i].SetActive(false);
		}

		for(int i = 0; i < hardLevelLoadings.Length; i++) {
			hardLevelLoadings[i].SetActive(false);
		}

		ChampLoading.SetActive(false);
		ChampNoInternetLoading.SetActive(false);
		goBGCrown.SetActive(false);
		
		// Treasure loading takes a random image and skips tooltip matching.
		if(isTreasure == true) {
			roading[UnityEngine.Random.Range(0, 6)].SetActive(true);

		} else {

			// Champ league shows the crown background with an online or offline image, then
			// returns before any tooltip lookup.
			if(isChampLeague) {
				goBGCrown.SetActive(true);

				if (Application.internetReachability == NetworkReachability.NotReachable) {
					ChampNoInternetLoading.SetActive(true);
					return;
				} else {
					ChampLoading.SetActive(true);
					return;
				}
			}
		
			// First pass: type-1 tooltips whose target_level list contains the current level; for
			// example, "5,12" at level 12 adds that tooltip's tid.
			for(int i = 0; i < Singleton<NetworkManager>.Instance.toolTipList.Count; i++) {
				if(Singleton<NetworkManager>.Instance.toolTipList[i].type == 1) {
					foreach(int level in ParseLevels(Singleton<NetworkManager>.Instance.toolTipList[i].target_level)) {
						if(level == GameGlobalData.NowPlayLevel) {
							tipIds.Add(Singleton<NetworkManager>.Instance.toolTipList[i].tid);
						}
					}
				}
			}

			if(tipIds.Count > 0) {
				if(tipIds.Count == 1) {
					tmpIndex = tipIds[0];
				} else {
					tmpIndex = tipIds[UnityEngine.Random.Range(0, tipIds.Count)];
				}

				// A tid maps to roading[tid - 1]. With 10 images, tid 3 shows roading[2], while
				// tid 10 or higher takes the random branch.
				if(tmpIndex > roading.Length - 1) {
					int rand = 8;

					roading[UnityEngine.Random.Range(0, rand)].SetActive(true);

				} else {

					roading[tmpIndex - 1].SetActive(true);
				}

				return;

			} 

			// Second pass, reached only when no exact match was found: type-1 tooltips with
			// nonzero bounds that enclose the level inclusively, so 10 and 20 match levels 10
			// through 20.
			for(int i = 0; i < Singleton<NetworkManager>.Instance.toolTipList.Count; i++) {
				if(Singleton<NetworkManager>.Instance.toolTipList[i].type == 1 &&
				   Singleton<NetworkManager>.Instance.toolTipList[i].more_level != 0 &&
				   Singleton<NetworkManager>.Instance.toolTipList[i].less_level != 0 &&
				   Singleton<NetworkManager>.Instance.toolTipList[i].more_level <= GameGlobalData.NowPlayLevel &&
				   Singleton<NetworkManager>.Instance.toolTipList[i].less_level >= GameGlobalData.NowPlayLevel) {

					tipIds.Add(Singleton<NetworkManager>.Instance.toolTipList[i].tid);
				}
			}

			if(tipIds.Count > 0) {
				if(tipIds.Count == 1) {
					tmpIndex = tipIds[0];
				} else {
					tmpIndex = tipIds[UnityEngine.Random.Range(0, tipIds.Count)];
				}
				
				if(tmpIndex > roading.Length - 1) {
					roading[UnityEngine.Random.Range(0, roading.Length)].SetActive(true);

				} else {
					
					roading[tmpIndex - 1].SetActive(true);
				}

				return;
			}

			// No tooltip matched, so any image is picked at random.
			roading[UnityEngine.Random.Range(0, roading.Length)].SetActive(true);
		}
	}

	public void ShowPopup(bool isTreasure = false, bool isTreasureMap = false, bool isChampLeague = false){
		if(isTween)
			return;

		POPUP_DEFINE.POPUP_STATE = (int)POPUP.LOADING;
		Lobby.Instance.PopupBlocker.SetActive(true);

		// Any loader type other than NONE switches to the hard background.
		bool isHard = (GameGlobalData.hardLevelLoaderType != HardLevelLoaderType.NONE);

		goBGNormal.SetActive(!isHard);
		goBGHard.SetActive(isHard);

		TreausreLoading.SetActive(false);


		if (isTest) {
			for (int i = 0; i < roading.Length; i++)
				roading [i].SetActive (false);

			roading [testnum].SetActive (true);

		} else if (GameGlobalData.hardLevelLoaderType != HardLevelLoaderType.NONE) {
			for (int i = 0; i < roading.Length; i++)
				roading [i].SetActive (false);

			for(int i = 0; i < hardLevelLoadings.Length; i++) {
				// Only the hard image whose index equals the loader type's integer value stays on.
				hardLevelLoadings[i].SetActive(i == (int)GameGlobalData.hardLevelLoaderType);
			}

			// 어려운 레벨로딩 중에 예외가 생겨서 로딩 취소 된 상태(true) -> 그래서 새로운 로딩은 타입을 FAILED로 해줌
			GameGlobalData.SetHardLevelLoaderType(HardLevelLoaderType.FAILED);

		} else {
			InitPopup(isTreasure, isChampLeague);
		}

		Switch.SetActive(true);

		// Hides all loading images, shows the treasure loading object and returns before any item
		// deduction or start request.
		if(isTreasureMap){
			for(int i = 0; i < roading.Length; i++){
				roading[i].SetActive(false);
			}
			TreausreLoading.SetActive(true);
			StartCoroutine("treausess");
			return;
		}
		
		// Three slots in rocket, UFO, TNT order; 0 leaves a slot empty.
		List<int> ItemList = new List<int>();
		ItemList.Add(0);
		ItemList.Add(0);
		ItemList.Add(0);

		// Each selected start item is skipped during its tutorial, or for UFO and TNT while the
		// matching buff is on; otherwise the local count drops before the request is sent.
		if(GameGlobalData.UseStartItemRocket && !PopupSingleton<LevelInfoPopup>.Instance.IsMoveTutorial){
			ItemList[0] = GameDefine.START_ITEM_ROCKET_IID;
			Singleton<NetworkManager>.Instance.userInfo.myItemList.Find(Item => Item.iid == GameDefine.START_ITEM_ROCKET_IID).item_cnt--;
		}

		if(GameGlobalData.UseStartItemUFO && Singleton<LifeManager>.Instance.isUFOBuff == 0 && !PopupSingleton<LevelInfoPopup>.Instance.IsUFOTutorial){
			ItemList[1] = GameDefine.START_ITEM_UFO_IID;
			Singleton<NetworkManager>.Instance.userInfo.myItemList.Find(Item => Item.iid == GameDefine.START_ITEM_UFO_IID).item_cnt--;
		}
		
		if(GameGlobalData.UseStartItemTNT && Singleton<LifeManager>.Instance.isTurtleBuff == 0 && !PopupSingleton<LevelInfoPopup>.Instance.IsTurtleTutorial){
			ItemList[2] = GameDefine.START_ITEM_TNT_IID;
			Singleton<NetworkManager>.Instance.userInfo.myItemList.Find(Item => Item.iid == GameDefine.START_ITEM_TNT_IID).item_cnt--;
		}

		// isTest is cleared so the next show runs normally; the test path only closes after five
		// seconds and sends no request.
		if (isTest) {
			isTest = false;
			StartCoroutine ("testloute");
		} else if(isTreasure){
			Singleton<NetworkManager>.Instance.SendGameStarttBox(GameGlobalData.NowPlayTreasureLevel, ItemList, CallBack);
		}else{
			Singleton<NetworkManager>.Instance.SendGameStart(GameGlobalData.NowPlayLevel, ItemList, CallBack);
		}
	}

	/// <summary>
	/// Toggles the lobby treasure map half a second in. When hiding it, the player picture object
	/// is switched off and on again, and the popup closes one second later.
	/// </summary>
	IEnumerator treausess(){
		yield return new WaitForSeconds(0.5f);

		if(!Lobby.Instance.TreasureMapObject.activeSelf) {

			Lobby.Instance.ActiveTreasureMap(true);

		} else {

			Lobby.Instance.ActiveTreasureMap(false);

			if(StageManager.Instance.myPicture != null) {
				StageManager.Instance.myPicture.gameObject.SetActive(false);
				StageManager.Instance.myPicture.gameObject.SetActive(true);
			}

		}

		yield return new WaitForSeconds(1f);

		Close();
	}

	IEnumerator testloute(){
		yield return new WaitForSeconds(5f);
		Close();
	}

	/// <summary>
	/// Clears the state and the whole popup queue before loading Ingame, so any queued lobby popups
	/// are dropped.
	/// </summary>
	void CallBack(){
		POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;
		POPUP_DEFINE.Clear();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Ingame");
	}

	IEnumerator GoToGame() {
		yield return new WaitForSeconds(0.2f);
		POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;
		POPUP_DEFINE.Clear();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Ingame");
	}

	public void TweenComp(){
		isTween = false;
	}

	/// <summary>
	/// Hides the blocker without checking the queue and switches the popup off at once, with no
	/// close tween.
	/// </summary>
	public void Close(){
		if(isTween) {
			return;
		}

		Lobby.Instance.PopupBlocker.SetActive(false);
		POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;
		isTween = true;

		isTween = false;
		Switch.SetActive(false);
	} 

	public void TweenCompClose(){
		isTween = false;

		Switch.SetActive(false);
	}
}
