/*
 * Builds one page of a level map: each Refresh returns the previous page's pooled objects, spawns
 * landmark effects, then places level balls at fixed coordinates and styles each one from the
 * player's level and star score. Balls are kept in listLevelBalls by position (level modulo 15)
 * and reused across refreshes. Effects, friend pictures and landmarks are held in fields so the
 * next Refresh can despawn them. The stage one past GameGlobalData.GameMaxStage shows a
 * coming-soon cloud and text instead of balls. Ball count comes from StageManager's shared
 * levelballPositionList, which is filled once from this page's serialized placeholders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

public class Stage : MonoBehaviour
{
	/// <summary>
	/// Stage number starting at 1; values below 1 make Refresh stop right after clearing landmarks.
	/// </summary>
	public int currentStageNumber = -1;
	public Transform myPicture;

	[SerializeField]
	private Transform pivotLevelBalls;
	/// <summary>
	/// Placeholders that only supply coordinates: they are hidden in Awake, and their
	/// anchoredPositions fill the shared position list when it is empty.
	/// </summary>
	[SerializeField]
	private List<RectTransform> listLevelBallPosition;
	/// <summary>
	/// Slot i holds the ball for position i of whichever stage is shown, so a stage change restyles
	/// the same objects instead of spawning new ones.
	/// </summary>
	public List<LevelBall> listLevelBalls = new List<LevelBall>();
	public Image BackFroundImage;
	public Image BackFroundImage_1;
	public Canvas canvasForLevelBallText;
	public Text stageText;
	public GameObject TutorialArrowObject;
	public RectTransform secondBackGroundImageRect;

	/// <summary>
	/// Pictures spawned onto balls by SpawnLevelball, kept so the next Refresh can despawn them.
	/// </summary>
	private List<Transform> friendPicture = new List<Transform>();
	private Transform CloudCommingFx;
	private Transform CommingSoonText;

	/// <summary>
	/// One row of 15 offsets per axis; Refresh picks the row with (stage - 1) % 1, which is always
	/// 0. For example ball 2 of any stage sits at (284, 31).
	/// </summary>
	int[,] levelBallX = new int[,] {
		{19,169,284,272,185,42,-100,-162,-94,36,169,214,166,42,-84}
	};
	int[,] levelBallY = new int[,] {
		{-164,-84,31,177,298,371,447,579,709,789,872,1018,1164,1261,1354}
	};
	int[] StageTextX = new int[] { -37,-131,-149,-143,-148,-117,-156,-156,-175,-72 };
	int[] StageTextY = new int[] { -103,-146,-172,-177,-89,-76,-148,-252,-154,-145 };

	[Header("--만렙리그--")]
	private Transform idleFX;
	bool isMaxStage = false;
	bool isShowNowFX = false;
	bool isText = false;

	void Awake()
	{
		foreach (var item in listLevelBallPosition)
		{
			item.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The 0.3 s wait comes before triggering Idle, and the null check matters because a later
	/// Refresh can despawn CloudCommingFx and set it to null during that wait.
	/// </summary>
	IEnumerator showIdle()
	{
		yield return new WaitForSeconds(.3f);

		if (CloudCommingFx != null)
		{
			CloudCommingFx.GetComponent<Animator>().SetTrigger("Idle");
		}
	}

	public void Refresh()
	{
		// Landmarks are cleared before the stage check, so an out-of-range stage shows none.
		ClearLandMark();

		if (currentStageNumber < 1)
		{
			return;
		}

		secondBackGroundImageRect.anchoredPosition = new Vector2(0, 1024);
		secondBackGroundImageRect.sizeDelta = new Vector2(1000, 1024);
		isMaxStage = false;

		SpawnLandMark();

		///destory fx
		if (myPicture != null && PoolManager.Pools["PoolManager_Stage"].IsSpawned(myPicture))
		{
			PoolManager.Pools["PoolManager_Stage"].Despawn(myPicture, PoolManager.Pools["PoolManager_Stage"].transform);
		}
		if (idleFX != null)
		{
			if (PoolManager.Pools["PoolManager_Stage"].IsSpawned(idleFX))
			{
				PoolManager.Pools["PoolManager_Stage"].Despawn(idleFX);
			}
		}
		if (CloudCommingFx != null)
		{

			// CloudCommingFx is nulled after despawn so the coming-soon branch spawns a fresh one.
			// idleFX and CommingSoonText keep their references, and IsSpawned stops them being
			// despawned twice.
			if (PoolManager.Pools["PoolManager_Stage"].IsSpawned(CloudCommingFx))
			{
				PoolManager.Pools["PoolManager_Stage"].Despawn(CloudCommingFx);
				CloudCommingFx = null;
			}
		}
		if (CommingSoonText != null)
		{
			if (PoolManager.Pools["PoolManager_Stage"].IsSpawned(CommingSoonText))
			{
				PoolManager.Pools["PoolManager_Stage"].Despawn(CommingSoonText);
			}
		}



		if (friendPicture != null)
		{
			for (int i = 0; i < friendPicture.Count; i++)
			{
				if (friendPicture[i] != null && PoolManager.Pools["PoolManager_Stage"].IsSpawned(friendPicture[i]))
				{
					PoolManager.Pools["PoolManager_Stage"].Despawn(friendPicture[i], PoolManager.Pools["PoolManager_Stage"].transform);
				}
			}
			friendPicture.Clear();
		}
		else
		{
			friendPicture = new List<Transform>();
		}


		BackFroundImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
		BackFroundImage_1.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 1024);

		RectTransform scrollViewRectTransform = null;
		// The first Refresh to run seeds StageManager's list from this page's placeholders; later
		// pages reuse those same positions.
		if (Singleton<StageManager>.Instance.levelballPositionList == null || Singleton<StageManager>.Instance.levelballPositionList.Count == 0)
		{
			for (int i = 0; i < listLevelBallPosition.Count; i++)
			{
				Singleton<StageManager>.Instance.levelballPositionList.Add(listLevelBallPosition[i].anchoredPosition);
			}
		}

		///레벨볼 오브젝트 리셋.
		foreach (var item in listLevelBalls)
		{
			// Every cached ball is reset before restyling but stays in listLevelBalls rather than
			// going back to the pool.
			if (item != null)
				item.OnDespawn();
		}

		scrollViewRectTransform = null;

		// The coming-soon page spawns the cloud only when none is held, but spawns the text on
		// every Refresh of this stage.
		if (currentStageNumber == GameGlobalData.GameMaxStage + 1)
		{
			/// 만렙으로 설정 해주고 커밍순 표시만 따로 해주면됨.
			if (CloudCommingFx == null)
			{
				CloudCommingFx = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_ComingSoon");
				CloudCommingFx.SetParent(this.transform);
				CloudCommingFx.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 400);
			}
			StartCoroutine(showIdle());

			CommingSoonText = PoolManager.Pools["PoolManager_Stage"].Spawn("Text_Comingsoon");
			CommingSoonText.SetParent(this.transform);
			CommingSoonText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 279);


			pivotLevelBalls.gameObject.SetActive(false);

			return;
		}

		///다른 스테이지 들은 생성 시켜줌.
		pivotLevelBalls.gameObject.SetActive(true);

		// An exception here is logged, and later balls are not placed, but LoadUserPictures below
		// still runs.
		try
		{
			Debug.LogError("StageManager.Instance.levelballPositionList" + Singleton<StageManager>.Instance.levelballPositionList.Count);
			for (int i = 0; i < Singleton<StageManager>.Instance.levelballPositionList.Count; i++)
			{
				// Zero-based level index: stage 3, i = 4 gives (2 * 15) + 4 = 34. Indexes past
				// GameMaxLevel - 1 get a disabled placeholder ball.
				int level = ((currentStageNumber - 1) * 15) + i;

				if (level > GameGlobalData.GameMaxLevel - 1)
				{
					scrollViewRectTransform = SpawnLevelball_Soon(level);
				}
				else
				{
					scrollViewRectTransform = SpawnLevelball(level);
				}

				const int c = 1;
				scrollViewRectTransform.SetParent(this.pivotLevelBalls);
				scrollViewRectTransform.anchoredPosition = new Vector2(levelBallX[(currentStageNumber - 1) % c, i], levelBallY[(currentStageNumber - 1) % c, i]);
				scrollViewRectTransform.localScale = Vector3.one;

				// The label Text is moved onto canvasForLevelBallText, so it renders on that
				// canvas rather than under the ball.
				Text button = scrollViewRectTransform.GetComponentInChildren<Text>();
				button.rectTransform.SetParent(canvasForLevelBallText.transform);
			}

		}
		catch (Exception e)
		{
			Debug.Log(string.Format("{0} {1} {2}", e.Message, e.Source, e.StackTrace));
		}

		Singleton<StageManager>.Instance.LoadUserPictures(currentStageNumber);

		pivotLevelBalls.gameObject.SetActive(true);
		canvasForLevelBallText.gameObject.SetActive(true);



		if (GameGlobalData.GameMaxStage + 1 == currentStageNumber)
		{
			pivotLevelBalls.gameObject.SetActive(false);
			canvasForLevelBallText.gameObject.SetActive(false);
			ClearLandMark();
			isMaxStage = true;
			return;
		}
	}

	private void OnDestroy()
	{
		if (Singleton<LocaleManager>.Instance != null)
		{
		}
	}

	private RectTransform SpawnLevelball(int indexCurrentLevel)
	{
		// levelInfoList is read with the zero-based index, while the label and the unlock checks
		// use levelInfo.gid.
		LevelData levelInfo = Singleton<NetworkManager>.Instance.levelInfoList[indexCurrentLevel];

		///기본으로 만드는 것들.
		LevelBall levelBall = GetLevelBall(indexCurrentLevel);
		Transform t_levelBall = levelBall.transform;
		Button myButton = levelBall.btnLevelBall;
		RectTransform btnRectTransform = levelBall.rectTransform;
		Text posText = levelBall.txt;
		BetterOutline btnOutline = levelBall.outline;
		Animator levelAnimator = levelBall.animator;

		levelBall.SetActiveHardLevelBottom(false);

		posText.text = levelInfo.gid.ToString();

		posText.color = new Color(63f / 255f, 53f / 255f, 43f / 255f);

		///현재 깨야하는 레벨 아이들 FX 추가.
		bool isHardStage = false;
		// The idle effect marks the player's current uncleared level, shown only on its own stage:
		// game_level 31 gives ((31 - 1) / 15) + 1 = 3. Only the last one spawned is kept in
		// idleFX.
		if (currentStageNumber == ((Singleton<NetworkManager>.Instance.userInfo.game_level - 1) / 15) + 1
			&& Singleton<NetworkManager>.Instance.userInfo.game_level == levelInfo.gid && !GameGlobalData.isClearLevel)
		{
			idleFX = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_LevelBallIdle");
			idleFX.SetParent(t_levelBall);
			idleFX.localPosition = new Vector3(0, 0, 0);
		}

		// A ball is playable when its gid is at or below the player's game_level and within
		// GameMaxLevel.
		if (Singleton<NetworkManager>.Instance.userInfo.game_level >= levelInfo.gid && levelInfo.gid <= GameGlobalData.GameMaxLevel)
		{
			myButton.interactable = true;

			// A negative starPoint means no score is recorded and takes the plain NORMAL sprite in
			// the else branch.
			int starPoint = Singleton<GameDataManager>.Instance.GetStarPoint(levelInfo.gid);

			if (starPoint >= 0)
			{
				// The level just cleared shows the BASIC sprite with its outline hidden, not a
				// star sprite.
				if (Singleton<NetworkManager>.Instance.userInfo.game_level.Equals(levelInfo.gid) && GameGlobalData.isClearLevel)
				{
					LevelBallType lobbyLevelBallType = isHardStage ? LevelBallType.HARD : LevelBallType.BASIC;
					Vector2 startUpColor = lobbyLevelBallType == LevelBallType.HARD ?
							new Vector2(0, -10) + new Vector2(0, 3.5f) : Vector2.zero;

					levelBall.SetLevelBallImage(Singleton<StageManager>.Instance.levelballSpriteList[(int)lobbyLevelBallType], startUpColor);

					btnOutline.enabled = false;
					btnOutline.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
					btnOutline.GetComponent<RectTransform>().offsetMax = new Vector2(btnOutline.GetComponent<RectTransform>().offsetMax.x, -5);
				}
				else
				{
					levelBall.SetActiveHardLevelBottom(isHardStage);
					// Star sprites start at list index 2, so starPoint 3 uses sprite 5; starPoint
					// 4 also turns on the animator object.
					levelBall.SetLevelBallImage(Singleton<StageManager>.Instance.levelballSpriteList[starPoint + 2], new Vector2(0, 6.1f));

					btnOutline.enabled = true;
					btnOutline.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -15.2f);
					btnOutline.GetComponent<RectTransform>().offsetMax = new Vector2(btnOutline.GetComponent<RectTransform>().offsetMax.x, 17.2f);

					if (starPoint == 4)
					{
						levelAnimator.gameObject.SetActive(true);
					}
					else
					{
						levelAnimator.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				LevelBallType lobbyLevelBallType = isHardStage ? LevelBallType.HARD2 : LevelBallType.NORMAL;
				Vector2 startUpColor = lobbyLevelBallType == LevelBallType.HARD ?
						new Vector2(0, -10) + new Vector2(0, 3.5f) : Vector2.zero;
				levelBall.SetLevelBallImage(Singleton<StageManager>.Instance.levelballSpriteList[(int)lobbyLevelBallType], startUpColor);

				btnOutline.enabled = false;
				btnOutline.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				btnOutline.GetComponent<RectTransform>().offsetMax = new Vector2(btnOutline.GetComponent<RectTransform>().offsetMax.x, -5);
			}

			// Balls are reused, so old listeners are removed first; otherwise one click would
			// start every level this ball has shown.
			myButton.onClick.RemoveAllListeners();
			myButton.onClick.AddListener(() => Singleton<Lobby>.Instance.GameStart(levelInfo.gid));
		}
		else
		{
			// Locked balls use the LOCKED sprite and cannot be clicked.
			LevelBallType lobbyLevelBallType = LevelBallType.LOCKED;
			Vector2 startUpColor = lobbyLevelBallType == LevelBallType.HARD ?
							new Vector2(0, -10) + new Vector2(0, 3.5f) : Vector2.zero;
			levelBall.SetLevelBallImage(Singleton<StageManager>.Instance.levelballSpriteList[(int)lobbyLevelBallType], startUpColor);

			btnOutline.enabled = false;
			btnOutline.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			btnOutline.GetComponent<RectTransform>().offsetMax = new Vector2(btnOutline.GetComponent<RectTransform>().offsetMax.x, -5);

			levelAnimator.gameObject.SetActive(false);
			myButton.interactable = false;
		}

		if (Singleton<FacebookManager>.Instance.isFBLogin)
		{
			if (Singleton<NetworkManager>.Instance.friendsList != null)
			{
				List<UserInfo_Jons> friendList = new List<UserInfo_Jons>();
				for (int i = 0; i < Singleton<NetworkManager>.Instance.friendsList.Count; i++)
				{
					// Only friends other than the player whose game_level equals this ball's gid
					// get a picture.
					if (Singleton<NetworkManager>.Instance.friendsList[i].fb_uid != Singleton<NetworkManager>.Instance.userInfo.fb_uid)
					{
						if (Singleton<NetworkManager>.Instance.friendsList[i].game_level == levelInfo.gid)
						{
							friendList.Add(Singleton<NetworkManager>.Instance.friendsList[i]);
						}
					}
				}
				if (friendList.Count > 0)
				{
					for (int i = 0; i < friendList.Count; i++)
					{
						if (friendList[i] != null)
						{
							Transform tr = PoolManager.Pools["PoolManager_Stage"].Spawn("FriendPicture");

							// A friend with an empty or null fb_uid gets a centred picture, and
							// the method returns at once, so later friends in the list get no
							// picture.
							if (friendList[i].fb_uid == string.Empty || friendList[i].fb_uid == null)
							{
								///NPC 로딩.
								tr.SetParent(t_levelBall, false);
								tr.localPosition = Vector3.zero;
								tr.SetAsLastSibling();
								friendPicture.Add(tr);
								return btnRectTransform;
							}
							tr.GetComponent<FriendsPicture>().uidString = friendList[i].fb_uid;
							tr.GetComponent<FriendsPicture>().leagIdx = friendList[i].league_type;
							tr.GetComponent<FriendsPicture>().SetUserImage();

							tr.SetParent(t_levelBall, false);
							// Each picture is offset by 7 per index so they stack visibly: the
							// third friend sits at (14, 14).
							tr.localPosition = new Vector3(7 * i, 7 * i, 0);
							tr.SetAsLastSibling();
							friendPicture.Add(tr);
						}
					}

				}

			}
		}

		return btnRectTransform;
	}

	/// <summary>
	/// NPC 데이터 생성. 
	/// </summary>
	/// <returns>The NPC picture.</returns>
	/// <param name="parent">Parent.</param>
	/// <param name="npcIndex">Npc index.</param>
	private Transform CreateNPCPicture(Transform parent, int npcIndex)
	{
		Transform t = PoolManager.Pools["PoolManager_Stage"].Spawn("FriendPicture");
		t.GetComponent<FriendsPicture>().SetNPCImage(npcIndex);

		t.SetParent(parent, false);
		t.localPosition = new Vector3(0, 0, 0);
		t.SetAsLastSibling();
		return t;
	}

	/// <summary>
	/// Used for indexes past the last level: the label shows indexLevel + 1, the sprite is list
	/// entry 0, and the button is disabled.
	/// </summary>
	private RectTransform SpawnLevelball_Soon(int indexLevel)
	{
		///기본으로 만드는 것들.
		LevelBall levelBall = GetLevelBall(indexLevel);
		Transform t_levelBall = levelBall.transform;
		Button myButton = levelBall.btnLevelBall;
		RectTransform btnRectTransform = levelBall.rectTransform;
		Text posText = levelBall.txt;
		BetterOutline btnOutline = levelBall.outline;
		Animator levelAnimator = levelBall.animator;

		posText.text = (indexLevel + 1).ToString();

		levelBall.SetLevelBallImage(Singleton<StageManager>.Instance.levelballSpriteList[0], Vector2.zero);
		btnOutline.enabled = false;
		btnOutline.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		btnOutline.GetComponent<RectTransform>().offsetMax = new Vector2(btnOutline.GetComponent<RectTransform>().offsetMax.x, -5);

		levelAnimator.gameObject.SetActive(false);
		myButton.interactable = false;

		return btnRectTransform;
	}

	/// <summary>
	/// Calls arrive with i rising from 0 in Refresh, so Add appends at exactly slot i. Null slots
	/// are refilled with a newly spawned ball.
	/// </summary>
	private LevelBall GetLevelBall(int indexLevel)
	{
		int i = indexLevel % 15;

		if ((listLevelBalls.Count <= i || listLevelBalls[i] == null))
		{
			Transform levelBall = PoolManager.Pools["PoolManager_Stage"].Spawn("Levelball");

			LevelBall l_levelBall = levelBall.GetComponent<LevelBall>();

			if (listLevelBalls.Count <= i)
			{
				listLevelBalls.Add(l_levelBall);
			}
			else
			{
				listLevelBalls[i] = l_levelBall;
			}

			return l_levelBall;
		}
		else
		{
			return listLevelBalls[i];
		}
	}

	/// <summary>
	/// One slot per landmark (Landmark1 and Landmark2), despawned by ClearLandMark.
	/// </summary>
	Transform[] arySpawnedLandmarks = new Transform[2];
	static readonly int LAST_LANDMARK_STAGE = 24;
	static readonly int STAGE_PRESET_COUNT = 7;

	[Header("FX Pivots")]
	public List<Transform> listPivots;
	/// <summary>
	/// After despawning, each landmark is put back under the landmark pool's transform and its slot
	/// is cleared, so the next clear skips it.
	/// </summary>
	private void ClearLandMark()
	{
		for (int i = 0; i < arySpawnedLandmarks.Length; ++i)
		{
			if (arySpawnedLandmarks[i] != null)
			{
				PoolManager.Pools["PoolManager_LandMark"].Despawn(arySpawnedLandmarks[i]);
				arySpawnedLandmarks[i].parent = PoolManager.Pools["PoolManager_LandMark"].transform;
				arySpawnedLandmarks[i] = null;
			}
		}
	}

	/// <summary>
	/// Stages past 24 wrap back by 24 / 7 * 7 = 21 in integer maths until they reach 24 or less:
	/// stage 30 uses stage 9's assets, and stage 46 goes 25 then 4. Missing asset names are
	/// skipped. The pivot index 2 * ((stage - 1) % 7) + i puts stage 9's two landmarks on pivots 2
	/// and 3, so listPivots needs 14 entries.
	/// </summary>
	void SpawnLandMark()
	{
		int aryIndex = 0;
		int balanceStageNum = currentStageNumber;

		while (balanceStageNum > LAST_LANDMARK_STAGE)
		{
			int stageAreaStart = LAST_LANDMARK_STAGE / STAGE_PRESET_COUNT * STAGE_PRESET_COUNT;
			balanceStageNum -= stageAreaStart;
		}

		for (int i = 0; i < 2; ++i)
		{
			string asset = string.Format("FX_Stage{0}_Landmark{1}", balanceStageNum, i + 1);
			if (!PoolManager.Pools["PoolManager_LandMark"].prefabs.ContainsKey(asset)) continue;

			Transform landMark = PoolManager.Pools["PoolManager_LandMark"].Spawn(asset);
			aryIndex = 2 * ((currentStageNumber - 1) % STAGE_PRESET_COUNT) + i;
			landMark.transform.parent = listPivots[aryIndex];
			landMark.transform.localScale = Vector3.one;
			landMark.transform.localPosition = Vector3.zero;

			arySpawnedLandmarks[i] = landMark;
		}
	}
}
