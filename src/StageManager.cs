/*
 * Builds and animates the lobby's stage map, where each Stage holds 15 level balls and a level
 * maps to stage (level - 1) / 15 + 1. SetStageAll returns the current stage objects to the
 * PoolManager_Stage pool, spawns a window of consecutive stages around the target and hands them
 * to the DynamicScrollRect, which reuses them through GetReplaceObject as the user scrolls.
 * LoadUserPictures and the friend and NPC spawners place pooled pictures on those balls. After a
 * cleared level, Start calls MoveNextLevel, a chain of UniRx timers that plays clear effects,
 * moves the player's picture, commits the new level and starts the next game flow through Lobby.
 * Ball lookups only succeed once SetStageAll has filled the window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using PathologicalGames;
using Dorteria.UnityEngine.UI.Ext;

public class StageManager : Singleton<StageManager>, IEventDynamicScrollRect
{
	public DynamicScrollRect stageScroll;
	public StageRectOcclusion stageRectOcclusion;
	public Transform myPicture;
 	/// <summary>
 	/// Sprites are indexed directly: clear results use index starPoint + 2 (3 to 6), and the
 	/// crystal effect uses index 6, so the list needs at least seven entries.
 	/// </summary>
 	public List<Sprite> levelballSpriteList = new List<Sprite>();
    public List<Vector2> levelballPositionList = new List<Vector2>();

    /// <summary>
    /// Level that the stage window is built around, taken from NowPlayLevel or, when that is 0,
    /// from the user's game_level; passed to stageRectOcclusion.Init.
    /// </summary>
    private int offsetLevel;

    protected StageManager() { }

	private void Awake()
	{
	}

	void Start()
	{
		// Reset on each scene start so that only a MoveNextLevel run during this lobby visit sets
		// it.
		moveNextLevelFlag = false;
		if (NetworkManager.Instance.userInfo != null)
		{
			SetStageAll();
		}
		else
		{
			Debug.Log("game_init doesn't call");
		}

        // A clear only animates forward while a level remains past the current one; otherwise the
        // map stays as built.
        if (GameGlobalData.isClearLevel)
        {
            if (NetworkManager.Instance.userInfo.game_level < GameGlobalData.GameMaxLevel)
            {
                MoveNextLevel();
            }
        }

		// When no level was cleared, the end-of-level popups start at once, while after a clear
		// MoveNextLevel starts them at the end of its timer chain.
		if(!GameGlobalData.isClearLevel)
		{
			Lobby.Instance.StartLevelEndPopupSequence();
		}
	}

	/// <summary>
	/// Replays the crystal clear animation on the ball of GameGlobalData.showCrystalLevel: the ball
	/// is hidden, the crystal effect spawns at 0.5 s, and at 1.167 s the ball comes back with
	/// sprite 6 and scrolling resumes. Levels outside 0 to GameMaxLevel are ignored.
	/// </summary>
	private void ShowCrystalTrophyEarnFX()
	{
		if(GameGlobalData.showCrystalLevel < 0 || GameGlobalData.showCrystalLevel > GameGlobalData.GameMaxLevel)
		{
			return;
		}

		// Scrolling is off for the whole animation so the ball cannot be recycled by the scroll
		// rect while the effect is parented to it.
		isPicMove = true;
		stageScroll.enabled = false;

		Transform currentLevelball = FindLevelball(GameGlobalData.showCrystalLevel);

		bool isHardLevel = HardLevelManager.Instance.IsHardLevel(GameGlobalData.showCrystalLevel);
		LevelBall ball = currentLevelball.GetComponent<LevelBall>();
		BetterOutline textBetterOutline = ball.outline;
		Transform levelFX = null;

		ball.SetActiveLevelBallImage(false);
		textBetterOutline.gameObject.SetActive(false);

		Observable.Timer(System.TimeSpan.FromSeconds(0.5f)).Subscribe(_ =>
		{

			AudioManager.PlayEffect(SoundCommon.Icon_Move_Crystal);

			// crystal
			levelFX = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_LevelBallClearCS");
			levelFX.SetParent(currentLevelball);
			levelFX.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 26);
			levelFX.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
		});
		
		Observable.Timer(System.TimeSpan.FromSeconds(1.167f)).Subscribe(_ =>
		{
			// The IsSpawned check keeps the despawn from running when the effect was never spawned
			// or was already returned to the pool.
			if (PoolManager.Pools["PoolManager_Stage"].IsSpawned(levelFX))
			{
				PoolManager.Pools["PoolManager_Stage"].Despawn(levelFX);
			}

			stageScroll.enabled = true;
			ball.SetActiveLevelBallImage(true);
			ball.SetActiveHardLevelBottom(isHardLevel);
			textBetterOutline.gameObject.SetActive(true);
			ball.SetLevelBallImage(levelballSpriteList[6], new Vector2(0, 6.1f));
			Transform parentRect = ball.txt.transform.parent;
			// OnDespawn is called before the label is re-parented, and parentRect is captured
			// first so the text can be put back under its original parent afterwards.
			ball.OnDespawn();

			textBetterOutline.enabled = true;
			textBetterOutline.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -15.2f);
			textBetterOutline.GetComponent<RectTransform>().offsetMax = new Vector2(textBetterOutline.GetComponent<RectTransform>().offsetMax.x, 17.20f);
			ball.txt.rectTransform.SetParent(parentRect);

			isPicMove = false;
		});
	}

	/// <summary>
	/// Any subscription held here is disposed both on destroy and before SetStageAll rebuilds the
	/// map.
	/// </summary>
	IDisposable disposable;

    public void OnDestroy()
	{
		if (disposable != null)
			disposable.Dispose ();
    }

    /// <summary>
    /// 1-based stage number of the player; clamped by CalculateMaxLevelAndMaxStage to at most
    /// GameMaxStage + 1.
    /// </summary>
    public int UserCurrentStage = 1;
	/// <summary>
	/// Rebuilds the scrollable stage window; stage = -1 means keep the computed stage, any other
	/// value both overrides UserCurrentStage and becomes the scroll target.
	/// </summary>
	public void SetStageAll(int stage = -1)
	{
        if (disposable != null)
		{
			disposable.Dispose();
		}

		CalculateMaxLevelAndMaxStage();

		int targetStage = UserCurrentStage;
		// After a failed or abandoned level the map opens on the last played stage instead of the
		// player's progress stage.
		if (!GameGlobalData.isClearLevel && GameGlobalData.lastPlayedStage != -1)
		{
			targetStage = GameGlobalData.lastPlayedStage;
		}

		if (stage != -1)
		{
            UserCurrentStage = stage;
            targetStage = stage;
		}

		// Children are copied to a list first because despawning moves them under the pool's
		// transform, which would shift indices of a live loop over content.
		List<Transform> clearList = new List<Transform> ();
		for (int i = 0; i < stageScroll.content.childCount; i++)
		{
			clearList.Add(stageScroll.content.GetChild(i));
		}

		for (int i = 0; i < clearList.Count; i++)
		{
			DespawnStage(clearList[i].transform);
		}

		Transform tempTransform = null;

        float height = 2048;
        
        List<GameObject> contents = new List<GameObject>();
        // The window size is capped by the number of stages, so a game with fewer stages than
        // MaxContentSize never spawns extra ones.
        StageRectOcclusion.MaxContentSize = Mathf.Min(StageRectOcclusion.MaxContentSize, GameGlobalData.GameMaxStage);
        var tempStageNumber = targetStage;

        // Keeps the window from running past the end. Example: MaxContentSize 5, GameMaxStage 20,
        // target 19 gives 19 + 5 - 2 = 22 > 20, so the window starts at 20 - 5 + 2 = 17 and covers
        // stages 17 to 21.
        if(tempStageNumber + StageRectOcclusion.MaxContentSize - 2 > GameGlobalData.GameMaxStage)
        {
            tempStageNumber = GameGlobalData.GameMaxStage - StageRectOcclusion.MaxContentSize + 2;
        }

        for (int i = 0; i < StageRectOcclusion.MaxContentSize; i++)
        {
            tempTransform = PoolManager.Pools["PoolManager_Stage"].Spawn("Stage");

            // Every spawned stage overwrites height, so the value passed to the scroll rect is the
            // last stage's LayoutElement minHeight, not 2048.
            height = tempTransform.GetComponent<LayoutElement>().minHeight;
            tempTransform.GetComponent<Stage>().currentStageNumber = tempStageNumber + i;
            tempTransform.SetParent(stageScroll.content, false);
            tempTransform.localScale = Vector3.one;
            contents.Add(tempTransform.gameObject);
            tempTransform.GetComponent<Stage>().Refresh ();
		}

            stageRectOcclusion.Init(offsetLevel);

            // The scroll rect uses 0-based indices: targetStage - 1 is the item to show,
            // tempStageNumber - 1 the first spawned item, and GameMaxStage + 1 the total item
            // count.
            stageScroll.Init(this, targetStage - 1, contents, tempStageNumber - 1, GameGlobalData.GameMaxStage + 1, height);

        // Shortens the content by 362 units (512 minus 150) after Init has sized it.
        stageScroll.content.sizeDelta = new Vector2(stageScroll.content.sizeDelta.x, stageScroll.content.sizeDelta.y - 512 + 150);
	}

	/// <summary>
	/// Moves the player's picture onto the ball of the current game_level; if that ball is not in
	/// the spawned window, the method returns without spawning a new picture.
	/// </summary>
	public void LoadUserPictures(int sta = 0)
	{
		// 내 프로필 사진
		Debug.Log("stage " + sta);
		if(myPicture != null)
		{
            // The old picture is returned to the pool under the pool's own transform before a
            // fresh one is spawned, so repeated calls do not pile up pictures.
            if (PoolManager.Pools["PoolManager_Stage"].IsSpawned(myPicture))
            {
                PoolManager.Pools["PoolManager_Stage"].Despawn(myPicture, PoolManager.Pools["PoolManager_Stage"].transform);
            }
        }
	    
		Transform userLevelBall = FindLevelball(NetworkManager.Instance.userInfo.game_level);

		if(userLevelBall == null)
        {
			if(sta == 12)
			{
				Debug.Log("errr");
			}
			
			return;
		}

		myPicture = SpawnUserPicture(NetworkManager.Instance.userInfo.fb_uid);
		// The picture sits beside the ball in the same container, 60 units above it, and last
		// among siblings so it draws on top.
		myPicture.SetParent(userLevelBall.parent, false);
		myPicture.localPosition = userLevelBall.localPosition + new Vector3(0, 60, 0);
		myPicture.SetAsLastSibling();
        // The ball's grandparent is the stage object, matching the Stage/LevelBalls/ball layout
        // DespawnStage relies on.
        userLevelBall.parent.parent.GetComponent<Stage>().myPicture = myPicture;
	}

	/// <summary>
	/// Spawns a pooled profile picture; hat setup runs only on the instance's first use, since
	/// pooled instances keep their state between spawns.
	/// </summary>
	public Transform SpawnUserPicture(string fb_uid)
	{
		Transform newPicture = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_PictureB");

		UserPicture profile = newPicture.GetComponent<UserPicture>();

		if (profile.isFirstInit)
		{
			profile.SetActiveHitImagePivot(false);
			profile.SetActiveHitFXPivot(false);

			if (GameGlobalData.oneClearInfo.IsAvailable && GameGlobalData.oneClearInfo.step.Value > 0)
			{
				profile.SetActiveHitImagePivot(true);
				// When a step-up is still pending, the hat shows the previous step so
				// MoveNextLevel can later animate it up to the current step.
				if (GameGlobalData.oneClearInfo.stepUp.showLobbyProfileStepUp)
				{
					profile.SetActiveHatImage(GameGlobalData.oneClearInfo.step.Value - 1);
				}
				else
				{
					profile.SetActiveHatImage(GameGlobalData.oneClearInfo.step.Value);
				}
			}

			profile.isFirstInit = false;
		}
		
		// Without a uid the picture keeps whatever image the pooled instance already had.
		if (fb_uid != string.Empty && fb_uid != null)
		{
			profile.uidString = fb_uid;
			profile.SetUserImage();
		}

		return newPicture;
	}
	
	/// <summary>
	/// Without a uid the picture is placed at the parent's origin with no image loaded; with one,
	/// it is offset diagonally by the parent's child count.
	/// </summary>
	public void SpawnFriendPicture(string fb_uid, Transform parents)
	{
		Transform newPicture = PoolManager.Pools["PoolManager_Stage"].Spawn("FriendPicture");
		
		if(fb_uid == string.Empty || fb_uid == null)
		{
			newPicture.SetParent(parents, false);
			newPicture.localPosition = Vector3.zero;
			newPicture.SetAsLastSibling();
			
			friendPicture.Add(newPicture);
			
			return;
		}
		
		newPicture.GetComponent<FriendsPicture>().uidString = fb_uid;
		newPicture.GetComponent<FriendsPicture>().SetUserImage();
		newPicture.SetParent(parents, false);
		// childCount already includes the new picture after SetParent. Example: a parent with 4
		// children before this call now has 5, giving an offset of (7, 7, 0); each further friend
		// moves 7 more on both axes.
		newPicture.localPosition = new Vector3(7 * (parents.childCount - 4), 7 * (parents.childCount - 4), 0);
		newPicture.SetAsLastSibling();

		friendPicture.Add(newPicture);
	}

	public void SpawnNPCPicture(int idx, Transform parents)
	{
		Transform newPicture = PoolManager.Pools["PoolManager_Stage"].Spawn("FriendPicture");

		newPicture.GetComponent<FriendsPicture>().SetNPCImage(idx);
		newPicture.SetParent(parents, false);
		newPicture.localPosition = new Vector3(0, 0, 0);
		newPicture.SetAsLastSibling();

		friendPicture.Add(newPicture);
	}

	#region ManagingLineRenderer

	/// <summary>
	/// Collects every friend and NPC picture spawned by this manager.
	/// </summary>
	List<Transform> friendPicture = new List<Transform>();

	#endregion

	public void JumpToStage(int stage, bool isHome)
	{
		stageRectOcclusion.JumpToStage(stage, isHome);
	}

	public void SetStageScrollEnable(bool enabled)
	{
        stageScroll.enabled = enabled;
    }

	/// <summary>
	/// OnComplete runs after a fixed 1.2 s delay, not on a signal from the scroll itself.
	/// </summary>
	public void ScrollToStage(int stage, System.Action OnComplete = null)
	{
		SetStageScrollEnable(true);
		stageRectOcclusion.ScrollToStage(stage);
		if(OnComplete != null)
		{
			StartCoroutine(timer(1.2f, OnComplete));
		}
	}

	IEnumerator timer(float sec, System.Action OnComplete)
	{
		yield return new WaitForSeconds(sec);
		OnComplete();
	}

    /// <summary>
    /// True while a clear animation is moving or hiding the player's picture.
    /// </summary>
    public bool isPicMove = false; //main mypicture move 유무

	public bool moveNextLevelFlag = false;
    /// <summary>
    /// Runs the level-clear sequence on timers measured from this call: 0.5 s clear effect and
    /// sound, 1.167 s ball restored with its result sprite, 1.5 s picture moves, 2.0 s new level
    /// committed, 2.5 s stage refreshed, then at 2.9 s (4.4 s after a hat step-up) scrolling
    /// resumes and the next game starts. It needs myPicture and the cleared level's ball to exist.
    /// </summary>
    public void MoveNextLevel()
    {		
		moveNextLevelFlag = true;

		UserPicture profile = myPicture.GetComponent<UserPicture>();
        isPicMove = true;

        CalculateMaxLevelAndMaxStage();

        bool moveToNextStage = false;
        // The 15th ball is the last of its stage, so clearing it scrolls to the next stage instead
        // of moving the picture along. Example: level 30 gives 30 % 15 == 0.
        if (NetworkManager.Instance.userInfo.game_level % 15 == 0)
        {
            moveToNextStage = true;
        }

		bool playerReadyForChampLeague = false;

		Transform currentLevelball = FindLevelball(NetworkManager.Instance.userInfo.game_level);
        bool isHardLevel = HardLevelManager.Instance.IsHardLevel(NetworkManager.Instance.userInfo.game_level);
		LevelBall ball = currentLevelball.GetComponent<LevelBall>();
		BetterOutline textBetterOutline = ball.outline;
		Transform levelFX = null;
		Transform levelOpenFX = null;
		// Result of the level just played; 1 to 4 select the bronze, silver, gold and crystal
		// clear effects by their pool names, and 0 skips the effect and the ball refresh.
		int starPoint = GameDataManager.Instance.GetStarPoint(GameGlobalData.NowPlayLevel);
		Transform nextLevelByMove = null;

        stageScroll.enabled = false;

        ball.SetActiveLevelBallImage(false);
		textBetterOutline.gameObject.SetActive(false);
		myPicture.gameObject.SetActive(false);

		// Offline, the league button is hidden; online, league checks run only once the next level
		// reaches max(16, leagueStartLevel). Example: leagueStartLevel 10 and game_level 15 give
		// 16 >= 16.
		if(Application.internetReachability == NetworkReachability.NotReachable){
			NetworkManager.Instance.showLeagueIcon = false;
			Lobby.Instance.leagueButton.gameObject.SetActive(false);
		} else{
			if(NetworkManager.Instance.leagueEndTime != 0)
			{
				// remainTime is only recomputed when an end time exists, and the reward branch
				// below checks the same condition before reading it.
				Lobby.Instance.remainTime = NetworkManager.Instance.leagueEndTime - GameUtils.ConvertToTimestamp(System.DateTime.UtcNow);
			}

			if(NetworkManager.Instance.includeLeague && NetworkManager.Instance.userInfo.game_level + 1 >= Mathf.Max(16, GameGlobalData.leagueStartLevel))
			{
				if(LocalDataManager.Instance.GetBeginnerEndLevel() != 0 && NetworkManager.Instance.userInfo.game_level + 1 >= LocalDataManager.Instance.GetBeginnerEndLevel() && NetworkManager.Instance.userInfo.league_type == 0)
				{
					PlayerPrefs.DeleteKey("BeginnerLeagueEndLevel");
					NetworkManager.Instance.CheckLeagueReward();
				} else if(NetworkManager.Instance.leagueEndTime != 0 && Lobby.Instance.remainTime <= 0 && NetworkManager.Instance.userInfo.league_type > 0)
				{
                    NetworkManager.Instance.CheckLeagueReward();
				} else if(LocalDataManager.Instance.GetOneDayLeagueData() == 0) {
                    LocalDataManager.Instance.SetOneDayLeagueData();
					NetworkManager.Instance.CheckLeagueJoinableLogin();
				} else{
					NetworkManager.Instance.LeagueAvailableCheck();
				}
			}
		}

		Observable.Timer(System.TimeSpan.FromSeconds(0.5f)).Subscribe(_ =>
		{
			if(starPoint == 4)
			{
				AudioManager.PlayEffect(SoundCommon.Icon_Move_Crystal);
			} else 
			{
				AudioManager.PlayEffect(SoundCommon.Icon_Move);
			}

			if(starPoint > 0)
			{
				if(starPoint == 1)
				{
					levelFX = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_LevelBallClearBR");
				} else if(starPoint == 2) {
					levelFX = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_LevelBallClearSV");
				} else if(starPoint == 3) {
					levelFX = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_LevelBallClearGD");
				} else if(starPoint == 4) {
					levelFX = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_LevelBallClearCS");
				}
				levelFX.SetParent(currentLevelball);
				levelFX.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 26);
				levelFX.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
				// overrideSorting lets the effect draw above neighbouring balls regardless of
				// sibling order.
				levelFX.GetComponent<Canvas>().overrideSorting = true;
			}
			
            if (GameGlobalData.teddyLeagueClearPoint > 0)
            {
                Lobby.Instance.leagueButton.GetComponent<Animator>().SetTrigger("Medal");
                Lobby.Instance.medalAniText.text = "+" + GameGlobalData.teddyLeagueClearPoint.ToString();
            }
            
			if(moveToNextStage && !playerReadyForChampLeague)
			{
				ScrollToStage(UserCurrentStage + 1);
			}
		});
		
		Observable.Timer(System.TimeSpan.FromSeconds(1.167f)).Subscribe(_ =>
		{
			if(PoolManager.Pools["PoolManager_Stage"].IsSpawned(levelFX))
			{
				PoolManager.Pools["PoolManager_Stage"].Despawn(levelFX);
			}

			if(starPoint > 0)
			{
				ball.SetActiveLevelBallImage(true);
				textBetterOutline.gameObject.SetActive(true);
                ball.SetActiveHardLevelBottom(isHardLevel);
				// starPoint 1 to 4 maps to sprites 3 to 6.
				ball.SetLevelBallImage(levelballSpriteList[starPoint + 2], new Vector2(0, 6.1f));
				Transform parentRect = ball.txt.transform.parent;
				ball.OnDespawn();

				textBetterOutline.enabled = true;
				textBetterOutline.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -15.2f);
				textBetterOutline.GetComponent<RectTransform>().offsetMax = new Vector2(textBetterOutline.GetComponent<RectTransform>().offsetMax.x, 17.20f);
				ball.txt.rectTransform.SetParent(parentRect);
			}

		});
        
		Observable.Timer(System.TimeSpan.FromSeconds(1.5f)).Subscribe(_ =>
		{
			// When moving to the next stage the picture stays hidden here; otherwise it tweens
			// over 1 s to 54 units above the ball after game_level as it stands now, before the
			// 2.0 s step commits a new value.
			if(!moveToNextStage)
			{
				myPicture.gameObject.SetActive(true);
				nextLevelByMove = FindLevelball(NetworkManager.Instance.userInfo.game_level + 1);
				myPicture.DOLocalMove(new Vector3(nextLevelByMove.localPosition.x, nextLevelByMove.localPosition.y + 54, nextLevelByMove.localPosition.z), 1.0f);
			}
		});

		Transform nextLevel = null;
		Observable.Timer(System.TimeSpan.FromSeconds(2.0f)).Subscribe(_ =>
		{
			// The new level, the one after the level cleared, is committed locally here, after the move
			// starts (the server's user_info may already have set it). Later lookups such as the open
			// effect and UserCurrentStage use it.
			NetworkManager.Instance.userInfo.game_level = GameGlobalData.NowPlayLevel + 1;
			LocalDataManager.Instance.SetGameLevel(NetworkManager.Instance.userInfo.game_level);
			nextLevel = FindLevelball(NetworkManager.Instance.userInfo.game_level);

			levelOpenFX = PoolManager.Pools["PoolManager_Stage"].Spawn("FX_LevelBallOpen");
			levelOpenFX.SetParent(nextLevel);
			levelOpenFX.localPosition = new Vector3(0, 0, 0);
			levelOpenFX.localScale = new Vector3(100, 100, 100);

			// Recomputed from the new level so the 2.5 s step refreshes the right stage. Example:
			// new level 16 gives (15 / 15) + 1 = 2.
			UserCurrentStage = (NetworkManager.Instance.userInfo.game_level - 1) / 15 + 1;
		});

		Observable.Timer(System.TimeSpan.FromSeconds(2.5f)).Subscribe(_ =>
		{
			var stage = FindStage(UserCurrentStage);
			// Clearing these flags stops a later Start from replaying the clear sequence.
			GameGlobalData.isClearLevel = false;
			GameGlobalData.isLastStageLevelClear = false;

			if(stage != null)
			{
				stage.Refresh();
				if(moveToNextStage && !playerReadyForChampLeague)
				{
				}
			}

			if(PoolManager.Pools["PoolManager_Stage"].IsSpawned(levelOpenFX))
			{
				PoolManager.Pools["PoolManager_Stage"].Despawn(levelOpenFX);
			}
		});


		// Final step time; a pending hat step-up adds 1.5 s so its effect, started at 2.9 s, can
		// play before the hat is set to its final image.
		float stepDelay = 2.9f;

		// trophy profile step animation
		if (GameGlobalData.oneClearInfo.IsAvailable && GameGlobalData.oneClearInfo.step.Value > 0)
		{
			if (GameGlobalData.oneClearInfo.stepUp.showLobbyProfileStepUp)
			{
				// The step-up flag is consumed here so it plays only once per clear.
				GameGlobalData.oneClearInfo.stepUp.showLobbyProfileStepUp = false;
				stepDelay += 1.5f;

                Observable.Timer(System.TimeSpan.FromSeconds(2.90f)).Subscribe(_ =>
                {
                    profile.SetActiveHitImagePivot(false);
                    profile.SetActiveHitFXPivot(true);
                    profile.SetActiveHatFX(GameGlobalData.oneClearInfo.step.Value);
                });
            }
        }

        Observable.Timer(System.TimeSpan.FromSeconds(stepDelay)).Subscribe(_ =>
        {
            if (GameGlobalData.oneClearInfo.IsAvailable && GameGlobalData.oneClearInfo.step.Value > 0)
            {
                profile.SetActiveHitImagePivot(true);
                profile.SetActiveHatImage(GameGlobalData.oneClearInfo.step.Value);
                profile.SetActiveHitFXPivot(false);
            }

            isPicMove = false;

            // After a stage change scrolling stays off here; ScrollToStage, called at 0.5 s, has
            // already re-enabled it.
            if (!moveToNextStage)
            {
                stageScroll.enabled = true;
            }

            Debug.LogWarningFormat("MoveNextLevel : showInfo {0}    Reward {1}", GameGlobalData.isAlreadyShowAwsChallengeInfo, GameGlobalData.NeedToRewardPopup);
            // While a challenge is running, the game start and popups are left to the challenge
            // flow when a reward popup is pending or its info has not been shown yet.
            if (GameGlobalData.awsChallengeInfo.remain_time.Value > 0 && GameGlobalData.NeedToRewardPopup)
                return;

            if (GameGlobalData.awsChallengeInfo.remain_time.Value > 0 && !GameGlobalData.isAlreadyShowAwsChallengeInfo)
                return;

            // The first time the player passes firstSessionLoginLevel, the saved flag is set so
            // the NPC popup start happens only once.
            if (Singleton<NetworkManager>.Instance.userInfo.game_level >= GameGlobalData.firstSessionLoginLevel + 1
                && LocalDataManager.Instance.GetFirstSessionLogin() == 0)
            {
                LocalDataManager.Instance.SetFirstSessionLogin(1);
                Lobby.Instance.GameStart
                (
                Singleton<NetworkManager>.Instance.userInfo.game_level,
                firstSessionLoginNpcPop: true,
                levelPassOn: true
                );
            }
            else
            {
                Lobby.Instance.GameStart(Singleton<NetworkManager>.Instance.userInfo.game_level, false, true);
            }

            Lobby.Instance.StartLevelEndPopupSequence();
        });


	}

    /// <summary>
    /// Derives UserCurrentStage and offsetLevel from NowPlayLevel, falling back to the server
    /// game_level when NowPlayLevel is 0. Example: game_level 16 gives stage 2 and offsetLevel 16.
    /// </summary>
    private void CalculateMaxLevelAndMaxStage()
    {
		if(GameGlobalData.NowPlayLevel == 0)
		{
			UserCurrentStage = (NetworkManager.Instance.userInfo.game_level - 1) / 15 + 1;
			offsetLevel = NetworkManager.Instance.userInfo.game_level;
		} else {
			UserCurrentStage = (GameGlobalData.NowPlayLevel - 1) / 15 + 1;
			offsetLevel = GameGlobalData.NowPlayLevel;
		}

        if (UserCurrentStage > GameGlobalData.GameMaxStage + 1)
        {
            UserCurrentStage = GameGlobalData.GameMaxStage + 1;
        }

        Debug.Log("GameGlobalData.GameMaxStage : " + GameGlobalData.GameMaxStage);
    }

    // 레벨이 속한 스테이지에서 레벨볼을 찾기
    public Transform FindLevelball(int level)
    {
        // Returns null when the level's stage is not among the spawned stages; inactive stages are
        // searched too.
        Transform levelBall = null;

        Stage[] stages = stageScroll.content.GetComponentsInChildren<Stage>(true);

        var stateNumber = ((level - 1) / 15) + 1;

        int tempLevelballIndex = 0;
        try
        {
            for (int i = 0; i < stages.Length; i++)
            {
                Debug.Log("activeStage : " + stages[i].currentStageNumber);
                if (stages[i].currentStageNumber.Equals(stateNumber))
                {
					// Ball index within the stage: level 31 gives 31 % 15 - 1 = 0, and level 30
					// gives 0 - 1, so the multiple-of-15 case takes the stage's last ball instead.
					tempLevelballIndex = level % 15 - 1;
					if(level % 15 == 0)
					{
						tempLevelballIndex = stages[i].listLevelBalls.Count - 1;
					}
					levelBall = stages[i].listLevelBalls[tempLevelballIndex].transform;
				}
            }
        }
        catch (Exception) { Debug.LogError("level"); }

		if(stateNumber == 4)
		{
			Debug.Log("level : " + level);
			Debug.Log("tempLevelballIndex : " + tempLevelballIndex);
		}

        return levelBall;
    }

    /// <summary>
    /// Returns the spawned stage with that number, or null; with duplicates the last one found
    /// wins.
    /// </summary>
    public Stage FindStage(int stage)
    {
        Stage fStage = null;
        Stage[] stages = stageScroll.content.GetComponentsInChildren<Stage>(true);

        for (int i = 0; i < stages.Length; i++)
        { 
            if (stages[i].currentStageNumber.Equals(stage))
            {
                fStage = stages[i];
            }
        }

        return fStage;
    }

    /// <summary>
    /// Returns a stage's level balls and then the stage itself to the pool, reparenting them under
    /// the pool's transform; the balls are listed first because despawning removes them from
    /// LevelBalls.
    /// </summary>
    public void DespawnStage(Transform stageTransform)
    {
        Transform levelBalls = stageTransform.Find("LevelBalls");
        
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < levelBalls.childCount; i++)
            list.Add(levelBalls.GetChild(i));

        for (int i = 0; i < list.Count; i++)
        {
            if (PoolManager.Pools["PoolManager_Stage"].IsSpawned(list[i]))
            {
                PoolManager.Pools["PoolManager_Stage"].Despawn(list[i], PoolManager.Pools["PoolManager_Stage"].transform);
            }
        }

        if(PoolManager.Pools["PoolManager_Stage"].IsSpawned(stageTransform))
        {
            PoolManager.Pools["PoolManager_Stage"].Despawn(stageTransform, PoolManager.Pools["PoolManager_Stage"].transform);
        }
    }

    /// <summary>
    /// Scroll rect callback that reuses a stage object for another 0-based item index, turning it
    /// into stage index + 1 and redrawing it.
    /// </summary>
    public GameObject GetReplaceObject(GameObject replaceObj, int index)
    {
        replaceObj.GetComponent<Stage>().currentStageNumber = index + 1;
        replaceObj.GetComponent<Stage>().Refresh();

        return replaceObj;
    }
    
    public int leaguePopupNum = -1;

}
