/*
 * Shows the level-failed popup and settles the weekly league medal reward for a failed attempt.
 * ShowPopup raises the popup blocker, builds the view through InitPopup, updates the per-level
 * failure counter and starts the show tween; isTween blocks further input until TweenComp clears
 * it. InitPopup adds the failure reward to the league list at once but holds the player's own
 * total back in tempHonorPoint and tempHonorBuffPoint, which ShowMedalAni or the close path
 * commits later. Close returns to the Lobby scene, while RetryButton closes through Close1 and
 * queues follow-up popups depending on remaining lives.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class LevelFailPopup : PopupSingleton<LevelFailPopup>
{
	public GameObject Switch;
	public GameObject Main;

	/// <summary>
	/// Set while a show or close tween runs; every public entry point returns early while it is
	/// true, so repeated taps start nothing twice.
	/// </summary>
	private bool isTween;

	public Text levelText;
	public GameObject noMedalFrame;
	public GameObject medalFrame;
	public Text medalNumText;
	public Text medalBuffNumText;
	public GameObject MedalAni_A;
	public GameObject MedalAni_B;
	public GameObject ItemBuff;
	public GameObject MedalTagObject;

	/// <summary>
	/// Once true, InitPopup skips the reward block on later shows; nothing in this class sets it
	/// back to false.
	/// </summary>
	public bool medalSumComp;  //점수 계산이 끝났는지의 여부.

	[Header("EarnEffect")]	//광석과 세계코인 보석 등이 경과에 따라서 날라가는 효과.
	public Transform effectStartPos;  //이펙트의 시작위치 입니다 레벨실패와 같이 카운팅을 받지 않는 경우 메달이 태그로 날라간다.


	public ScrollFriendRankView friendRankView;

	/// <summary>
	/// Reward points counted in InitPopup but not yet added to the player's own league total;
	/// ShowMedalAni or BaseClosePopupCompleted adds them and zeroes both fields, so they are
	/// committed once.
	/// </summary>
	private int tempHonorPoint;
	private int tempHonorBuffPoint;

	[Header("STRING_ID")]
	[SerializeField]
	string strID_Level = null;

	/// <summary>
	/// Guards the failure count in ShowPopup; it is set once and is not cleared anywhere in this
	/// class.
	/// </summary>
	private bool counted = false;

	#region Inspector Field

	[Header("OneClearBooster")]
	[SerializeField]
	private GameObject goPivotHatFX;

	[SerializeField]
	private GameObject[]    aryHatFX;

	[SerializeField]
	private GameObject goPivotHatMedal;

	[SerializeField]
	private Animator    animatorMedalRetryBtn;

	[SerializeField]
	private GameObject goPivotHatNoMedal;

	[SerializeField]
	private Animator    animatorNoMedalRetryBtn;

	[SerializeField]
	private float hatOffSoundDelay = 0.8f;

	#endregion

	protected LevelFailPopup()
	{
	}

	#region Action

	/// <summary>
	/// Disabling the Animator leaves the button at whatever scale the animation reached, so the
	/// scale is reset to one by hand.
	/// </summary>
	private void StopPlayButtonAnimMedal()
	{
		animatorMedalRetryBtn.enabled = false;
		animatorMedalRetryBtn.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Re-enables the Animator and restarts the scale animation from its first frame on layer 0.
	/// </summary>
	private void PlayPlayButtonAnimMedal()
	{
		animatorMedalRetryBtn.enabled = true;
		animatorMedalRetryBtn.Play("FX_ButtonScale_Start", 0, 0f);
	}

	private void StopPlayButtonAnimNoMedal()
	{
		animatorNoMedalRetryBtn.enabled = false;
		animatorNoMedalRetryBtn.transform.localScale = Vector3.one;
	}

	private void PlayPlayButtonAnimNoMedal()
	{
		animatorNoMedalRetryBtn.enabled = true;
		animatorNoMedalRetryBtn.Play("FX_ButtonScale_Start", 0, 0f);
	}

	private void SetActiveHatRoot(bool bActive)
	{
		goPivotHatFX.SetActive(bActive);
	}

	/// <summary>
	/// Shows only the effect for a 1-based step: step 2 activates aryHatFX[1] and hides the rest,
	/// while step 0 or a step past the array length hides all of them.
	/// </summary>
	private void SetActiveHatFallFX(int step)
	{
		for (int iIndex = 0; iIndex < aryHatFX.Length; ++iIndex)
		{
			aryHatFX[iIndex].SetActive(iIndex == (step - 1));
		}
	}

	/// <summary>
	/// Moves the shared hat effect under the medal frame, plays the effect for the failed booster
	/// step and pauses the retry button animation for two seconds; the timer is tied to this
	/// GameObject, so it is disposed if the object is destroyed. The step is then reset to zero so
	/// the fall plays once per failure.
	/// </summary>
	private void ShowHatFallMedal()
	{
		StopPlayButtonAnimMedal();

		goPivotHatFX.transform.parent = goPivotHatMedal.transform;
		goPivotHatFX.transform.localPosition = Vector3.zero;

		SetActiveHatRoot(true);
		SetActiveHatFallFX(GameGlobalData.oneClearInfo.boosterFailedStep);

		Observable.Timer(TimeSpan.FromSeconds(2))
			.Subscribe(_ =>
			{
				PlayPlayButtonAnimMedal();
			}).AddTo(gameObject);

		GameGlobalData.oneClearInfo.boosterFailedStep = 0;
	}

	/// <summary>
	/// Same sequence as ShowHatFallMedal, with the effect parented under the no-medal frame
	/// instead.
	/// </summary>
	private void ShowHatFallNoMedal()
	{
		StopPlayButtonAnimNoMedal();

		goPivotHatFX.transform.parent = goPivotHatNoMedal.transform;
		goPivotHatFX.transform.localPosition = Vector3.zero;

		SetActiveHatRoot(true);
		SetActiveHatFallFX(GameGlobalData.oneClearInfo.boosterFailedStep);

		Observable.Timer(TimeSpan.FromSeconds(2))
			.Subscribe(_ =>
			{
				PlayPlayButtonAnimNoMedal();
			}).AddTo(gameObject);

		GameGlobalData.oneClearInfo.boosterFailedStep = 0;
	}

	/// <summary>
	/// The medal frame appears only when the player's level reaches the league threshold, leagues
	/// are on, the level is valid for the booster and a reward entry with clear_type 0 exists; in
	/// every other case the no-medal frame shows. Either frame can host the hat fall when
	/// boosterFailedStep is nonzero.
	/// </summary>
	private void InitPopup()
	{
		MedalAni_A.SetActive(false);
		MedalAni_B.SetActive(false);
		MedalTagObject.SetActive(false);

		SetActiveHatRoot(false);

		if (Singleton<LifeManager>.Instance.isMedalBuff == Network_Define.STATE_MEDAL_BUFF.ON)
		{	//배수 이팩트
			ItemBuff.SetActive(true);
		}
		else
		{
			ItemBuff.SetActive(false);
		}
       
		// The threshold is the larger of 16 and leagueStartLevel: with leagueStartLevel 20 the
		// player needs level 20, with 10 they need level 16.
		if (Singleton<NetworkManager>.Instance.userInfo.game_level >= Mathf.Max(16, GameGlobalData.leagueStartLevel) && !Singleton<NetworkManager>.Instance.noLeague && GameGlobalData.oneClearInfo.IsValidLevel())
		{
			if (Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find(item => item.clear_type == 0) != null)
			{	//실패 했을때의 보상
				medalFrame.SetActive(true);
				noMedalFrame.SetActive(false);

				//주간리그 해트 낙하
				if (GameGlobalData.oneClearInfo.boosterFailedStep != 0)
				{
					ShowHatFallMedal();
				}

				int honorPoint = Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find(item => item.clear_type == 0).honor_point;
				medalNumText.text = honorPoint.ToString();

				// With the medal buff on, one extra point is added rather than doubling the
				// reward: a reward of 10 yields 10 plus 1, and a reward of 0 yields no bonus at
				// all.
				if (honorPoint > 0)
				{	//배수 처리
					if (Singleton<LifeManager>.Instance.isMedalBuff == Network_Define.STATE_MEDAL_BUFF.ON)
					{
						tempHonorBuffPoint = 1; //하나 보상 받아 가   (2배인데 받아가는 것은 1개 입니다)
					}
					else
					{
						tempHonorBuffPoint = 0;
					}
				}
				else
				{
					tempHonorBuffPoint = 0;
				}

				if (!medalSumComp)
				{	//레벨 실패에서는 이펙트가 날아가지는 않는다. 바로 계산처리
					// The player's list entry is found by leagueRank, which is 1-based, so rank 3
					// updates index 2. A rank of zero or less falls back to a search by ca_uid,
					// which also stores the found rank on userInfo.
					if (Singleton<NetworkManager>.Instance.leagueMemberList != null && Singleton<NetworkManager>.Instance.leagueMemberList.Count != 0)
					{	//주간 리그가 진행중이면 리스트 항목을 갱신한다. (필요함) 
						if (Singleton<NetworkManager>.Instance.userInfo.leagueRank <= Singleton<NetworkManager>.Instance.leagueMemberList.Count)
						{
							if (Singleton<NetworkManager>.Instance.userInfo.leagueRank > 0)
							{
								// Each chained assignment adds to the player's total and copies
								// the new total into the list entry, so the list shows the reward
								// at once.
								Singleton<NetworkManager>.Instance.leagueMemberList[Singleton<NetworkManager>.Instance.userInfo.leagueRank - 1].honor_point =
									Singleton<NetworkManager>.Instance.userInfo.league_honor_point += honorPoint;

								Singleton<NetworkManager>.Instance.leagueMemberList[Singleton<NetworkManager>.Instance.userInfo.leagueRank - 1].honor_point =
									Singleton<NetworkManager>.Instance.userInfo.league_honor_point += tempHonorBuffPoint;
							}
							else
							{
								for (int k = 0; k < Singleton<NetworkManager>.Instance.leagueMemberList.Count; k++)
								{
									if (Singleton<NetworkManager>.Instance.leagueMemberList[k].ca_uid == Singleton<NetworkManager>.Instance.userInfo.ca_uid)
									{
										Singleton<NetworkManager>.Instance.userInfo.leagueRank = Singleton<NetworkManager>.Instance.leagueMemberList[k].leagueRank; //여기가 핵심

										Singleton<NetworkManager>.Instance.leagueMemberList[k].honor_point =
											Singleton<NetworkManager>.Instance.userInfo.league_honor_point += honorPoint;
										Singleton<NetworkManager>.Instance.leagueMemberList[k].honor_point =
											Singleton<NetworkManager>.Instance.userInfo.league_honor_point += tempHonorBuffPoint;
										break;
									}
								}
							}
						}
						else
						{	//순위권 밖이면 리스트 데이터를 갱신하지 않는다. 
							Singleton<NetworkManager>.Instance.userInfo.league_honor_point += honorPoint;
							Singleton<NetworkManager>.Instance.userInfo.league_honor_point += tempHonorBuffPoint;
						}
					}
					else
					{
						Singleton<NetworkManager>.Instance.userInfo.league_honor_point += honorPoint;
						Singleton<NetworkManager>.Instance.userInfo.league_honor_point += tempHonorBuffPoint;
					}

					// The points are taken back out of the player's total and parked in the temp
					// fields, so only the list entry stays updated; the total catches up when
					// ShowMedalAni or the close path commits them.
					tempHonorPoint = honorPoint;
					Singleton<NetworkManager>.Instance.userInfo.league_honor_point -= honorPoint;
					Singleton<NetworkManager>.Instance.userInfo.league_honor_point -= tempHonorBuffPoint;

					if (tempHonorPoint > 0)
					{	//획득한 메달이 있으면 이팩을 표시 한다.
						Singleton<FacebookManager>.Instance.SendMedalPointEarned(honorPoint + tempHonorBuffPoint, "Other Reward");
						StartCoroutine("ShowMedalAni");

						// One burst per ten points, with a minimum of one: 25 points give 2, and 5
						// points give 0, which is raised to 1.
						int burstCount = (int)(tempHonorPoint * 0.1f);
						if (burstCount <= 0)
						{
							burstCount = 1;
						}

						//이펙트 출력시간 계산 출력되는 개수에 따라서
						float tempTime = Singleton<GoodsEarnManager>.Instance.GetTotalEmissionTime(burstCount);
					}

					medalSumComp = true;
				}
			}
			else
			{
				medalFrame.SetActive(false);
				noMedalFrame.SetActive(true);

				//주간리그 해트 낙하
				if (GameGlobalData.oneClearInfo.boosterFailedStep != 0)
				{
					ShowHatFallNoMedal();
				}
			}
		}
		else
		{
			medalFrame.SetActive(false);
			noMedalFrame.SetActive(true);

			//주간리그 해트 낙하
			if (GameGlobalData.oneClearInfo.boosterFailedStep != 0)
			{
				ShowHatFallNoMedal();
			}
		}

		// The bonus tag shows only when points are pending and the buff added one, as "(+1)"; in
		// every other case the bonus text is emptied, so text left from an earlier show is
		// cleared.
		if (tempHonorPoint > 0)
		{
			if (Singleton<LifeManager>.Instance.isMedalBuff == Network_Define.STATE_MEDAL_BUFF.ON)
			{	//배수 이팩트
				if (tempHonorBuffPoint > 0)
				{
					MedalTagObject.SetActive(true);
					medalBuffNumText.text = "(+" + tempHonorBuffPoint.ToString() + ")";
				}
				else
				{
					medalBuffNumText.text = string.Empty;
				}
			}
			else
			{
				medalBuffNumText.text = string.Empty;
			}
		}
		else
		{
			medalBuffNumText.text = string.Empty;
		}

		Singleton<LocaleManager>.Instance.UpdateFont(levelText);
		// The level label is the localized template for strID_Level, formatted with the current
		// level number.
		levelText.text = string.Format(Singleton<LocaleManager>.Instance.GetStr(strID_Level), GameGlobalData.NowPlayLevel.ToString());

		GameRank_Json rankingList = GameDataManager.LevelRanking.GetCurrentLevelRankingList();
	}

	#endregion

	/// <summary>
	/// Waits about 1.33 seconds, then commits the pending points only if the popup is still shown;
	/// once it has closed, BaseClosePopupCompleted has committed them instead.
	/// </summary>
	private System.Collections.IEnumerator ShowMedalAni()
	{
		yield return new WaitForSeconds(0.667f);
		yield return new WaitForSeconds(0.667f);
		if (Switch.activeSelf)
		{	//팝업화면이 켜진 상태이고 꺼지지 않은 상태면  따라가고
			Singleton<NetworkManager>.Instance.userInfo.league_honor_point += tempHonorPoint;
			Singleton<NetworkManager>.Instance.userInfo.league_honor_point += tempHonorBuffPoint;
			tempHonorPoint = 0;
			tempHonorBuffPoint = 0;
			yield return new WaitForSeconds(1);
		}//팝업이 꺼지면 순식간에 값이 갱신되어 타 팝업들이 영향을 끼칠수 있움으로 
		 //여기서 갱신 처리를 하지 않는다.
	}

	/// <summary>
	/// Ignored while a tween runs. Raises the popup blocker, marks the popup state and builds the
	/// view before starting the show tween, which calls TweenComp when it finishes.
	/// </summary>
	public void ShowPopup()
	{
		// 연속 터치 무시
		if (isTween)
		{
			return;
		}

		// Counts retries; RetryButton compares this with start_item_use_buy_count.
		GameGlobalData.recommed_retry_count++;

		Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);

		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_LEVEL_FAIL_RESTART;

		InitPopup();
		if (friendRankView)
		{
			friendRankView.SetLevel(GameGlobalData.NowPlayLevel);
		}

		isTween = true;

		// A repeat failure on the same level increments lastFailedCount, guarded by counted; a
		// different level restarts the count at 1.
		if (GameGlobalData.lastFailedLevel == GameGlobalData.NowPlayLevel)
		{
			if (!counted) //중복방지
			{
				//스테이지 실패 횟수 저장
				GameGlobalData.lastFailedCount++;
				counted = true;
			}
		}
		else
		{
			GameGlobalData.lastFailedLevel = GameGlobalData.NowPlayLevel;
			GameGlobalData.lastFailedCount = 1;
		}

		Switch.SetActive(true);
		gameObject.GetComponent<PopupTween>().ShowPopup(TweenComp);
	}

	public void TweenComp()
	{
		isTween = false;
	}

	/// <summary>
	/// Cancels running earn effects and signals completion before the close tween; TweenCompClose
	/// then sends the player to the Lobby scene.
	/// </summary>
	public void Close()
	{
		if (isTween)
		{
			return;
		}

		Singleton<GoodsEarnManager>.Instance.CancelEarnEffect();    //보석등 날아가는 계산중지

		DispatchEvent(EventDispatcher.COMPLETE);

		isTween = true;
		gameObject.GetComponent<PopupTween>().ClosePopup(TweenCompClose);
	}

	/// <summary>
	/// 코스튬 외의 팝업을 위한 팝업 닫힘 완료 처리
	/// </summary>
	private void BaseClosePopupCompleted()
	{
		isTween = false;
		Switch.SetActive(false);
		// Commits any points ShowMedalAni has not yet added and zeroes the temp fields, so the
		// reward reaches the player's total whichever path runs first.
		Singleton<NetworkManager>.Instance.userInfo.league_honor_point += tempHonorPoint;
		Singleton<NetworkManager>.Instance.userInfo.league_honor_point += tempHonorBuffPoint;
		tempHonorPoint = 0;
		tempHonorBuffPoint = 0;

		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;

		if (friendRankView != null)
		{
			friendRankView.OnClose();
		}
	}

	/// <summary>
	/// Runs when the tween started by Close finishes; it hides the blocker, shows the loading popup
	/// and loads the Lobby scene.
	/// </summary>
	public void TweenCompClose()
	{
		BaseClosePopupCompleted();

		// InGame 로딩 후에 아뎁터 충전 팝업 띄워 줄수 있게 세팅을 해준다.
		GameGlobalData.InGameLevelFail = true;

		Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);

		PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(false, false, false);
		UnityEngine.SceneManagement.SceneManager.LoadScene("Lobby");
	}

	/// <summary>
	/// Closes through Close1, which stays in the scene, then queues the next popups. With lives
	/// left or a free life, the item-use popup is queued in each case. With none, the free-life
	/// check chooses between the item-use popup followed by the ad life request, or a restart
	/// marker followed by the life shop.
	/// </summary>
	public void RetryButton()
	{
		if (isTween)
		{
			return;
		}

		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Close1();

		// Records that crystal access now comes from a retry after a failure.
		GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.RETRY_FROM_FAIL;

		if (Singleton<LifeManager>.Instance.life > 0 || Singleton<LifeManager>.Instance.isFreeLife == 1)
		{
			if (GameGlobalData.NowPlayLevel >= GameGlobalData.start_item_use_level)
			{  	// n 레벨 이상이면 시작 아이템 사용 유무를 묻는다.
				if (GameGlobalData.recommed_retry_count >= GameGlobalData.start_item_use_buy_count && Singleton<LifeManager>.Instance.life == 1)
				{
					POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_ITEM_USE_FROM_LEVEL_FAIL);
				}
				else
				{
					POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_ITEM_USE_FROM_LEVEL_FAIL);
				}
			}
			else
			{
				//시작 아이템 사용 유무를 위한 팝업
				POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_ITEM_USE_FROM_LEVEL_FAIL);
			}
		}
		else
		{
			// 보석 하나로 시작에서는 라이프 충전 처리를 아뎁터 충전으로 바꾼다.
			if (!Singleton<NetworkManager>.Instance.IsEarnFreeLifeForFirstZeroLife())
			{
				PopupSingleton<InGameFreeLifePopup>.Instance.lifeLocation = 2;

				//시작 아이템 사용 유무를 위한 팝업 --> 광고 재생 실패를 이유로 아뎁터 충전 팝업으로 분기하지 않는 문제
				POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_ITEM_USE_FROM_LEVEL_FAIL);
				//광고를 재생하지 못해 아뎁터 충전 팝업을 띄우지 못했던 문제로, 곧바로 아뎁터 팝업으로 연결함
				POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_LIFE_GET_AD_REQUEST);
			}
			else
			{   //광석 5개를 사용했습니다 시작 아이템 없이 시작
				POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_LEVEL_FAIL_RESTART);
				POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
			}

			Singleton<FacebookManager>.Instance.SendAppEventFirstZeroLife();
		}
	}

	/// <summary>
	/// Like Close, but it neither cancels earn effects nor leaves the scene; its tween calls
	/// TweenCompClose1.
	/// </summary>
	public void Close1()
	{
		if (isTween)
		{
			return;
		}

		DispatchEvent(EventDispatcher.COMPLETE);

		isTween = true;
		gameObject.GetComponent<PopupTween>().ClosePopup(TweenCompClose1);
	}

	/// <summary>
	/// Releases the popup blocker only when no popup is queued, so a popup queued by RetryButton
	/// keeps input blocked.
	/// </summary>
	public void TweenCompClose1()
	{
		BaseClosePopupCompleted();

		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
		}
	}
}
