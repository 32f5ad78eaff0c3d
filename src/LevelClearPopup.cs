/*
 * Runs the level-clear popup: it picks a trophy tier effect, counts the score up on screen, works
 * out league honor points and credits them to the user and the league list, then plays timed shake
 * and sound sequences. SetTrophy sets starPoint first, and the honor math and the FX coroutines
 * read it afterward. isTween blocks input while a PopupTween open or close is running. isShowPopup
 * lets the reward part of InitPopup run only once per showing. Each close button starts a close
 * tween whose callback decides what comes next: a push-permission ask, a share offer, or the
 * in-game loading popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dorteria.UnityEngine.UI.Ext;
using DG.Tweening;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

public class LevelClearPopup : PopupSingleton<LevelClearPopup>, IEventDynamicScrollRect
{
	protected LevelClearPopup()
	{
	}

	/// <summary>
	/// Returns the given object unchanged, so the dynamic scroll rect keeps using the object it
	/// passed in for every index.
	/// </summary>
	public GameObject GetReplaceObject(GameObject replaceObj, int index)
	{
		return replaceObj;
	}

	/// <summary>
	/// Reads the quest-present Y positions from the scene layout. These overwrite the field
	/// initializers, while the _NoQuest values keep their initializers because those private fields
	/// are not serialized.
	/// </summary>
	private void Awake()
	{
		this.frameMedalPos = this.trFrameMedal.transform.localPosition.y;
		this.fxQuestMedal_A_Pos = this.MedalAni_A.transform.localPosition.y;
		this.fxQuestMedal_B_Pos = this.MedalAni_B.transform.localPosition.y;
		this.defaultFramePos = this.DefaultFrame.transform.localPosition.y;
		this.goldFramePos = this.GoldFrame.transform.localPosition.y;
	}

	/// <summary>
	/// Moves the frames and medal effects between two layouts. For example, with no quest both
	/// medal frames go to Y 9 and MedalAni_A goes to Y -90; with a quest they go back to the Y
	/// values captured in Awake. Both medal frames share one Y value.
	/// </summary>
	private void UpdateUIPositionByQuestExist(bool isQuestExist)
	{
		float frameY = (!isQuestExist) ? this.frameMedalPos_NoQuest : this.frameMedalPos;
		float medalAY = (!isQuestExist) ? this.fxQuestMedal_A_Pos_NoQuest : this.fxQuestMedal_A_Pos;
		float medalBY = (!isQuestExist) ? this.fxQuestMedal_B_Pos_NoQuest : this.fxQuestMedal_B_Pos;
		float defaultFrameY = (!isQuestExist) ? this.defaultFramePos_NoQuest : this.defaultFramePos;
		float goldFrameY = (!isQuestExist) ? this.goldFramePos_NoQuest : this.goldFramePos;
		this.ChangeLocalPositionY(this.trFrameMedal, frameY);
		this.ChangeLocalPositionY(this.trFrameNoMedal, frameY);
		this.ChangeLocalPositionY(this.MedalAni_A.transform, medalAY);
		this.ChangeLocalPositionY(this.MedalAni_B.transform, medalBY);
		this.ChangeLocalPositionY(this.DefaultFrame.transform, defaultFrameY);
		this.ChangeLocalPositionY(this.GoldFrame.transform, goldFrameY);
	}

	/// <summary>
	/// Copies the position, edits it and assigns it back, because Vector3 is a struct and
	/// Transform.localPosition returns a copy that cannot be edited in place.
	/// </summary>
	private void ChangeLocalPositionY(Transform target, float newY)
	{
		Vector3 localPosition = target.localPosition;
		localPosition.y = newY;
		target.localPosition = localPosition;
	}

	/// <summary>
	/// Maps lastLevelTrophy to a tier: 1 gives bronze, 2 gives silver, and any other value gives
	/// gold with starPoint 3. It spawns the matching effect from the pool under Parents at (0, 47,
	/// 0) and scale 0.8, and plays the tier sound.
	/// </summary>
	private void SetTrophy()
	{
		int lastLevelTrophy = Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelTrophy;
		if (lastLevelTrophy == 1)
		{
			this.fx1 = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_LvClear_BR02");
			this.fx1.SetParent(this.Parents.transform);
			this.fx1.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, 47f, 0f);
			this.fx1.localScale = new Vector3(0.8f, 0.8f, 1f);
			this.starPoint = 1;
			AudioController.Play(SoundCommon.BRONZE_TROPHY_CLEAR);
		}
		else if (lastLevelTrophy == 2)
		{
			// The full trophy animation prefab is used only when the player clears their frontier
			// level below trophy_fx_skip_limit_level. This is the same test that later picks
			// ShowFX over ShowFX2 in InitPopup.
			if (GameGlobalData.NowPlayLevel == Singleton<NetworkManager>.Instance.userInfo.game_level)
			{
				if (Singleton<NetworkManager>.Instance.userInfo.game_level < GameGlobalData.trophy_fx_skip_limit_level)
				{
					this.fx1 = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_LvClear_TrophySV");
				}
				else
				{
					this.fx1 = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_LvClear_SV02");
				}
			}
			else
			{
				this.fx1 = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_LvClear_SV02");
			}
			this.fx1.SetParent(this.Parents.transform);
			this.fx1.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, 47f, 0f);
			this.fx1.localScale = new Vector3(0.8f, 0.8f, 1f);
			this.starPoint = 2;
			AudioController.Play(SoundCommon.SILVER_TROPHY_CLEAR);
		}
		else
		{
			if (GameGlobalData.NowPlayLevel == Singleton<NetworkManager>.Instance.userInfo.game_level)
			{
				if (Singleton<NetworkManager>.Instance.userInfo.game_level < GameGlobalData.trophy_fx_skip_limit_level)
				{
					this.fx1 = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_LvClear_TrophyGD");
				}
				else
				{
					this.fx1 = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_LvClear_GD02");
				}
			}
			else
			{
				this.fx1 = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_LvClear_GD02");
			}
			this.fx1.SetParent(this.Parents.transform);
			this.fx1.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, 47f, 0f);
			this.fx1.localScale = new Vector3(0.8f, 0.8f, 1f);
			this.starPoint = 3;
			AudioController.Play(SoundCommon.GOLD_TROPHY_CLEAR);
		}
	}

	/// <summary>
	/// Builds the popup contents. Everything before the isShowPopup check runs on every call:
	/// trophy, buff badge, frame choice and level text. The score count-up, rank refresh and
	/// honor-point crediting run only on the first call of a showing.
	/// </summary>
	private void InitPopup()
	{
		this.MedalTagObject.SetActive(false);
		this.SetTrophy();
		if (Singleton<LifeManager>.Instance.isMedalBuff == 1)
		{
			this.ItemBuff.SetActive(true);
		}
		else
		{
			this.ItemBuff.SetActive(false);
		}
		// Uses the user's frontier level, not the level just played. Below challengeLevel the
		// default frame always shows. Above it, the gold frame shows only for gold on an earlier
		// level that is not a challenge run.
		if (Singleton<NetworkManager>.Instance.userInfo.game_level < GameGlobalData.challengeLevel)
		{
			this.DefaultFrame.SetActive(true);
			this.GoldFrame.SetActive(false);
		}
		else if (Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelTrophy == 3)
		{
			if (GameGlobalData.NowPlayLevel == Singleton<NetworkManager>.Instance.userInfo.game_level)
			{
				this.GoldFrame.SetActive(false);
				this.DefaultFrame.SetActive(true);
			}
			else if (GameGlobalData.isChallenge)
			{
				this.GoldFrame.SetActive(false);
				this.DefaultFrame.SetActive(true);
			}
			else
			{
				this.GoldFrame.SetActive(true);
				this.DefaultFrame.SetActive(false);
			}
		}
		else
		{
			this.GoldFrame.SetActive(false);
			this.DefaultFrame.SetActive(true);
		}
		this.MedalAni_A.SetActive(false);
		this.MedalAni_B.SetActive(false);
		Singleton<LocaleManager>.Instance.UpdateFont(this.levelText);
		this.levelText.text = string.Format(Singleton<LocaleManager>.Instance.GetStr(this.strID_Level), GameGlobalData.NowPlayLevel.ToString());
		// BaseClosePopupCompleted clears this flag, so a second InitPopup call within one showing
		// cannot credit honor points twice.
		if (this.isShowPopup)
		{
			return;
		}
		this.isShowPopup = true;
		if (!Singleton<FacebookManager>.Instance.isFBLogin)
		{
			Singleton<FacebookManager>.Instance.SendAppEventShareButton("0");
		}
		int prevStarPoint = 0;
		// A negative stored result counts as no earlier clear. prevStarPoint then stays 0, which
		// marks a first clear below.
		int starPoint = Singleton<GameDataManager>.Instance.GetStarPoint(GameGlobalData.NowPlayLevel);
		if (starPoint >= 0)
		{
			prevStarPoint = starPoint;
		}
		// The stored result is used up; the field keeps the tier SetTrophy set (1, 2 or 3).
		starPoint = 0;
		// Sends the new score and trophy before ShowScore starts the on-screen count-up.
		Singleton<NetworkManager>.Instance.RefreshRankData(GameGlobalData.NowPlayLevel, Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelLevelScore, Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelTrophy);
		base.StartCoroutine("ShowScore");
		if (this.friendRankView)
		{
			this.friendRankView.SetLevel(GameGlobalData.NowPlayLevel);
		}
		bool isLeagueShown = false;
		// League rewards need a network connection, league data, and a frontier level of at least
		// max(16, leagueStartLevel); with leagueStartLevel 10 that threshold is 16. The played
		// level must also reach that threshold unless this is a challenge run.
		if (Application.internetReachability != NetworkReachability.NotReachable && Singleton<NetworkManager>.Instance.includeLeague && Singleton<NetworkManager>.Instance.userInfo.game_level >= Mathf.Max(16, GameGlobalData.leagueStartLevel) && !Singleton<NetworkManager>.Instance.noLeague)
		{
			if (GameGlobalData.isChallenge || GameGlobalData.NowPlayLevel >= Mathf.Max(16, GameGlobalData.leagueStartLevel))
			{
				isLeagueShown = true;
				this.frameInlcudeLeague.gameObject.SetActive(true);
				this.frameNoLeague.gameObject.SetActive(false);
				int earnedHonorPoint = 0;
				bool isNoReward = false;
				// All five entries, clear_type 0 through 4, must exist in leagueHonorPointInfo. If
				// any one is missing, earnedHonorPoint stays 0 and isNoReward stays false, so the
				// league frame shows 0.
				if (Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find((LeagueHonorInfo_Json Item) => Item.clear_type == 0) != null)
				{
					if (Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find((LeagueHonorInfo_Json Item) => Item.clear_type == 1) != null)
					{
						if (Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find((LeagueHonorInfo_Json Item) => Item.clear_type == 2) != null)
						{
							if (Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find((LeagueHonorInfo_Json Item) => Item.clear_type == 3) != null)
							{
								if (Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find((LeagueHonorInfo_Json Item) => Item.clear_type == 4) != null)
								{
									if (GameGlobalData.NowPlayLevel == Singleton<NetworkManager>.Instance.userInfo.game_level)
									{
										// On a frontier clear, the points for every tier up to the
										// one reached are added together. For example, starPoint 3
										// sums clear_type 1, 2 and 3. The lambda reads i while
										// Find runs, so each pass looks up the current i.
										for (int i = 1; i <= this.starPoint; i++)
										{
											earnedHonorPoint += Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find((LeagueHonorInfo_Json Item) => Item.clear_type == i).honor_point;
										}
										if (Singleton<LifeManager>.Instance.isMedalBuff == 1)
										{
											// The medal buff adds half the earned points, using
											// integer division: 25 earned gives 12 buff points.
											this.tempHonorBuffPoint = earnedHonorPoint / 2;
										}
										else
										{
											this.tempHonorBuffPoint = 0;
										}
									}
									else if (GameGlobalData.NowPlayLevel < Singleton<NetworkManager>.Instance.userInfo.game_level && prevStarPoint != 0)
									{
										if (prevStarPoint == 4 || this.starPoint <= prevStarPoint)
										{
											isNoReward = true;
										}
										else
										{
											for (int j = 0; j < this.starPoint - prevStarPoint; j++)
											{
												earnedHonorPoint += Singleton<NetworkManager>.Instance.leagueHonorPointInfo.Find((LeagueHonorInfo_Json Item) => Item.clear_type == prevStarPoint + 1).honor_point;
											}
											if (Singleton<LifeManager>.Instance.isMedalBuff == 1)
											{
												this.tempHonorBuffPoint = earnedHonorPoint / 2;
											}
											else
											{
												this.tempHonorBuffPoint = 0;
											}
										}
									}
								}
							}
						}
					}
				}
				// Challenge runs report the earned medals, without the buff, before the no-reward
				// exit, so the event is sent even when nothing is paid.
				if (GameGlobalData.isChallenge)
				{
					this.SendAppEvent_CrystalComplete(earnedHonorPoint);
				}
				// With no reward, the popup switches to the non-league frame, plays the short FX
				// sequence and returns. This skips crediting and the FX choice at the end of
				// InitPopup.
				if (isNoReward)
				{
					this.frameNoLeague.gameObject.SetActive(true);
					this.frameInlcudeLeague.gameObject.SetActive(false);
					base.StartCoroutine(this.ShowFX2());
					return;
				}
				else
				{
					if (Singleton<NetworkManager>.Instance.leagueMemberList != null && Singleton<NetworkManager>.Instance.leagueMemberList.Count > 0)
					{
						// A leagueRank from 1 to Count is used as a 1-based index into the member
						// list. A rank of 0 or less triggers a search by ca_uid, which also copies
						// that member's rank back to userInfo. A rank above Count credits only
						// userInfo.
						if (Singleton<NetworkManager>.Instance.userInfo.leagueRank <= Singleton<NetworkManager>.Instance.leagueMemberList.Count)
						{
							if (Singleton<NetworkManager>.Instance.userInfo.leagueRank > 0)
							{
								// The compound assignment adds the points to
								// userInfo.league_honor_point and writes the new total into the
								// member entry. The next line does the same for the buff points.
								Singleton<NetworkManager>.Instance.leagueMemberList[Singleton<NetworkManager>.Instance.userInfo.leagueRank - 1].honor_point = (Singleton<NetworkManager>.Instance.userInfo.league_honor_point += earnedHonorPoint);
								Singleton<NetworkManager>.Instance.leagueMemberList[Singleton<NetworkManager>.Instance.userInfo.leagueRank - 1].honor_point = (Singleton<NetworkManager>.Instance.userInfo.league_honor_point += this.tempHonorBuffPoint);
							}
							else
							{
								for (int k = 0; k < Singleton<NetworkManager>.Instance.leagueMemberList.Count; k++)
								{
									if (Singleton<NetworkManager>.Instance.leagueMemberList[k].ca_uid == Singleton<NetworkManager>.Instance.userInfo.ca_uid)
									{
										Singleton<NetworkManager>.Instance.userInfo.leagueRank = Singleton<NetworkManager>.Instance.leagueMemberList[k].leagueRank;
										Singleton<NetworkManager>.Instance.leagueMemberList[k].honor_point = (Singleton<NetworkManager>.Instance.userInfo.league_honor_point += earnedHonorPoint);
										Singleton<NetworkManager>.Instance.leagueMemberList[k].honor_point = (Singleton<NetworkManager>.Instance.userInfo.league_honor_point += this.tempHonorBuffPoint);
										break;
									}
								}
							}
						}
						else
						{
							Singleton<NetworkManager>.Instance.userInfo.league_honor_point += earnedHonorPoint;
							Singleton<NetworkManager>.Instance.userInfo.league_honor_point += this.tempHonorBuffPoint;
						}
					}
					else
					{
						Singleton<NetworkManager>.Instance.userInfo.league_honor_point += earnedHonorPoint;
						Singleton<NetworkManager>.Instance.userInfo.league_honor_point += this.tempHonorBuffPoint;
					}
					// The sixth child of the league frame shows the points earned without the
					// buff. The buff appears separately as "(+N)" and only when it is above 0.
					this.frameInlcudeLeague.GetChild(5).GetComponent<Text>().text = earnedHonorPoint.ToString();
					if (Singleton<LifeManager>.Instance.isMedalBuff == 1)
					{
						if (this.tempHonorBuffPoint > 0)
						{
							this.MedalTagObject.SetActive(true);
							this.medalBuffNumText.text = "(+" + this.tempHonorBuffPoint.ToString() + ")";
						}
						else
						{
							this.medalBuffNumText.text = string.Empty;
						}
					}
					else
					{
						this.medalBuffNumText.text = string.Empty;
					}
					// Stores the total paid out, base points plus buff, for other code to read.
					GameGlobalData.teddyLeagueClearPoint = earnedHonorPoint + this.tempHonorBuffPoint;
					if (earnedHonorPoint > 0)
					{
						// prevStarPoint above 0 means the level was cleared before, so the event
						// is labelled as a second clear reward.
						Singleton<FacebookManager>.Instance.SendMedalPointEarned(earnedHonorPoint + this.tempHonorBuffPoint, (prevStarPoint != 0) ? "Second Level Clear Reward" : "Level Clear Reward");
					}
					// The buff points are credited above, so Close1 does not add them again.
					this.tempHonorBuffPoint = 0;
				}
			}
		}
		if (!isLeagueShown)
		{
			this.frameNoLeague.gameObject.SetActive(true);
			this.frameInlcudeLeague.gameObject.SetActive(false);
		}
		// The long stepwise trophy FX plays only for a frontier clear below the skip limit. Every
		// other case gets the single-step ShowFX2.
		if (GameGlobalData.NowPlayLevel == Singleton<NetworkManager>.Instance.userInfo.game_level && Singleton<NetworkManager>.Instance.userInfo.game_level < GameGlobalData.trophy_fx_skip_limit_level)
		{
			base.StartCoroutine(this.ShowFX());
		}
		else
		{
			base.StartCoroutine(this.ShowFX2());
		}
	}

	/// <summary>
	/// Runs the callback one frame later. The yield null suspends until the next frame before
	/// OnCompleted is invoked.
	/// </summary>
	private IEnumerator WaitForFrame(Action OnCompleted)
	{
		yield return null;
		OnCompleted();
		yield break;
	}

	/// <summary>
	/// Sends a challenge-completion event. The crystal star point is sent as the stored value plus
	/// 1. Positive medals give "Medal" and "Medal+N"; zero gives "Etc" and "None"; negative values
	/// keep "Etc" for both parameters.
	/// </summary>
	private void SendAppEvent_CrystalComplete(int earnedMedal)
	{
		int nowPlayLevel = GameGlobalData.NowPlayLevel;
		int crystalStarPoint = Singleton<NetworkManager>.Instance.userInfo.crystal_star_point + 1;
		int starCount1;
		int starCount2;
		int starCount3;
		GameDataManager.LevelRanking.GetStarCount(out starCount1, out starCount2, out starCount3);
		string eParam = "Etc";
		string eParam2 = "Etc";
		if (earnedMedal > 0)
		{
			eParam = "Medal";
			eParam2 = string.Format("Medal+{0}", earnedMedal);
		}
		else if (earnedMedal == 0)
		{
			eParam2 = "None";
		}
		string eParam3 = "etc";
		// Turns the entry point into a text label. An access value not listed here keeps "etc".
		switch (GameGlobalData.crystalAccess)
		{
		case GameGlobalData.CrystalAccess.LOBBY:
			eParam3 = "Level Icon from Lobby";
			break;
		case GameGlobalData.CrystalAccess.QUEST:
			eParam3 = "Go! Icon from Quest Info Popup";
			break;
		case GameGlobalData.CrystalAccess.CHALLENGE:
			eParam3 = "Challenge Icon from Level Success Popup";
			break;
		case GameGlobalData.CrystalAccess.CONTEST:
			eParam3 = "Level Icon from Trophy Contest & Minimap";
			break;
		case GameGlobalData.CrystalAccess.RETRY_FROM_FAIL:
			eParam3 = "Retry from Level Fail Popup";
			break;
		case GameGlobalData.CrystalAccess.RETRY_OPTION:
			eParam3 = "Retry from Ingame Option Popup";
			break;
		case GameGlobalData.CrystalAccess.ETC:
			eParam3 = "etc";
			break;
		}
		Singleton<FacebookManager>.Instance.SendAppEventCrystalComplete(nowPlayLevel, starCount1, starCount2, starCount3, crystalStarPoint, eParam, eParam2, eParam3);
	}

	/// <summary>
	/// Waits about 1.37 seconds. If the popup is still shown, it then zeroes both pending honor
	/// counters so TweenCompClose1 adds nothing more.
	/// </summary>
	private IEnumerator ShowMedalAni()
	{
		yield return new WaitForSeconds(0.667f);
		yield return new WaitForSeconds(0.7f);
		if (this.Switch.activeSelf)
		{
			this.tempHonorPoint = 0;
			this.tempHonorBuffPoint = 0;
		}
		yield break;
	}

	/// <summary>
	/// Short FX sequence: after 0.8 seconds, one shake and one tier sound, followed by a 1.2 second
	/// wait. Tier 4 plays gold then crystal, with 0.6 seconds after each.
	/// </summary>
	private IEnumerator ShowFX2()
	{
		yield return new WaitForSeconds(0.8f);
		this.Main.transform.DOShakePosition(0.7f, 5f, 10, 90f, false, true);
		if (this.starPoint == 4)
		{
			AudioManager.PlayEffect(SoundCommon.GOLD_TROPHY_CLEAR, false);
			yield return new WaitForSeconds(0.6f);
			AudioManager.PlayEffect(SoundCommon.CRYSTAL_TROPHY_CLEAR, false);
			yield return new WaitForSeconds(0.6f);
		}
		else
		{
			if (this.starPoint == 1)
			{
				AudioManager.PlayEffect(SoundCommon.BRONZE_TROPHY_CLEAR, false);
			}
			else if (this.starPoint == 2)
			{
				AudioManager.PlayEffect(SoundCommon.SILVER_TROPHY_CLEAR, false);
			}
			else if (this.starPoint == 3)
			{
				AudioManager.PlayEffect(SoundCommon.GOLD_TROPHY_CLEAR, false);
			}
			yield return new WaitForSeconds(1.2f);
		}
		if (this.tempHonorPoint > 0)
		{
			base.StartCoroutine("ShowMedalAni");
			int i;
			// Finds the first index whose limit is at least tempHonorPoint. If no limit is that
			// high, i ends at the array length.
			for (i = 0; i < Singleton<LocalDataManager>.Instance.var.EarnMedalLimitsClear.Length; i++)
			{
				if (this.tempHonorPoint <= Singleton<LocalDataManager>.Instance.var.EarnMedalLimitsClear[i])
				{
					break;
				}
			}
			// One emission per ten points, rounded down and never below 1. For example, 25 points
			// give 2 emissions and 7 points give 1.
			int emitCount = (int)((float)this.tempHonorPoint * 0.1f);
			if (emitCount <= 0)
			{
				emitCount = 1;
			}
			float timeElapsed = Singleton<GoodsEarnManager>.Instance.GetTotalEmissionTime(emitCount);
		}
		yield break;
	}

	/// <summary>
	/// Long FX sequence that builds up tier by tier. It always starts with a shake and the bronze
	/// sound, and each higher tier adds a 0.8 or 1 second gap, a shake and the next sound. Gold
	/// gives three shakes in total; tier 4 goes from bronze straight to crystal.
	/// </summary>
	private IEnumerator ShowFX()
	{
		yield return new WaitForSeconds(0.8f);
		this.Main.transform.DOShakePosition(0.7f, 5f, 10, 90f, false, true);
		AudioManager.PlayEffect(SoundCommon.BRONZE_TROPHY_CLEAR, false);
		if (this.starPoint == 1)
		{
			yield return new WaitForSeconds(1.2f);
		}
		else if (this.starPoint == 2)
		{
			yield return new WaitForSeconds(0.8f);
			this.Main.transform.DOShakePosition(0.7f, 5f, 10, 90f, false, true);
			AudioManager.PlayEffect(SoundCommon.SILVER_TROPHY_CLEAR, false);
			yield return new WaitForSeconds(0.6f);
		}
		else if (this.starPoint == 3)
		{
			yield return new WaitForSeconds(0.8f);
			this.Main.transform.DOShakePosition(0.7f, 5f, 10, 90f, false, true);
			AudioManager.PlayEffect(SoundCommon.SILVER_TROPHY_CLEAR, false);
			yield return new WaitForSeconds(1f);
			this.Main.transform.DOShakePosition(0.7f, 5f, 10, 90f, false, true);
			AudioManager.PlayEffect(SoundCommon.GOLD_TROPHY_CLEAR, false);
			yield return new WaitForSeconds(0.617f);
		}
		else if (this.starPoint == 4)
		{
			yield return new WaitForSeconds(0.8f);
			this.Main.transform.DOShakePosition(0.7f, 5f, 10, 90f, false, true);
			AudioManager.PlayEffect(SoundCommon.CRYSTAL_TROPHY_CLEAR, false);
			yield return new WaitForSeconds(0.617f);
		}
		if (this.tempHonorPoint > 0)
		{
			int i;
			for (i = 0; i < Singleton<LocalDataManager>.Instance.var.EarnMedalLimitsClear.Length; i++)
			{
				if (this.tempHonorPoint <= Singleton<LocalDataManager>.Instance.var.EarnMedalLimitsClear[i])
				{
					break;
				}
			}
			int emitCount = (int)((float)this.tempHonorPoint * 0.1f);
			if (emitCount <= 0)
			{
				emitCount = 1;
			}
			float timeElapsed = Singleton<GoodsEarnManager>.Instance.GetTotalEmissionTime(emitCount);
		}
		yield break;
	}

	/// <summary>
	/// Counts the score up in 40 steps of 0.05 seconds, about 2 seconds in all. With a score of
	/// 12000, step 1 shows 300 and step 40 shows 12000. The score is read again at every step.
	/// </summary>
	private IEnumerator ShowScore()
	{
		for (int j = 0; j < 40; j++)
		{
			yield return new WaitForSeconds(0.05f);
			int noMedalScore = Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelLevelScore;
			this.noMedalScoreText.text = GameUtils.SetCommaText((int)((float)noMedalScore / 40f * (float)(j + 1)));
		}
		yield return new WaitForSeconds(0.6f);
		yield break;
	}

	/// <summary>
	/// Entry point for showing the popup, ignored while a tween runs. Each usage history is sent
	/// first and then cleared for the played level, so the event carries the full history.
	/// </summary>
	public void ShowPopup()
	{
		if (this.isTween)
		{
			return;
		}
		Singleton<FacebookManager>.Instance.SendAppeventBoosterUseHistory(GameGlobalData.NowPlayLevel);
		Singleton<LocalDataManager>.Instance.ClearStartItemUseHistory(GameGlobalData.NowPlayLevel);
		Singleton<FacebookManager>.Instance.SendAppeventInGameItemUseHistory(GameGlobalData.NowPlayLevel);
		Singleton<LocalDataManager>.Instance.ClearInGameItemUseHistory(GameGlobalData.NowPlayLevel);
		Singleton<FacebookManager>.Instance.SendAppeventInGameItemPurchaseHistory(GameGlobalData.NowPlayLevel);
		Singleton<LocalDataManager>.Instance.ClearInGameItemPurchaseHistory(GameGlobalData.NowPlayLevel);
		// Both frames are hidden first so that InitPopup turns on only the one it selects.
		this.GoldFrame.SetActive(false);
		this.DefaultFrame.SetActive(false);
		// Clearing the level that failed last resets the consecutive-fail tracking.
		if (GameGlobalData.lastFailedLevel == GameGlobalData.NowPlayLevel)
		{
			GameGlobalData.lastFailedCount = 0;
			GameGlobalData.lastFailedLevel = -1;
		}
		Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.LEVEL_CLEAR_POPUP;
		this.InitPopup();
		// isTween stays true until PopupTween calls TweenComp at the end of the open animation, so
		// buttons pressed during the open do nothing.
		this.isTween = true;
		this.Switch.SetActive(true);
		base.GetComponent<PopupTween>().ShowPopup(this.TweenComp);
		GameGlobalData.NowPlayLevelSuccess = true;
	}

	public void TweenComp()
	{
		this.isTween = false;
	}

	/// <summary>
	/// Sends the first-launch funnel step only while isFirstAppEvent is set. Level 4 sends "07-4.
	/// Level 4 : Cleared" and also sets isFirstLobby. Level 10 sends "15-2. Level 10 : Cleared".
	/// Levels outside 4 to 20 send nothing.
	/// </summary>
	private void FacebookAppEvent()
	{
		if (!Singleton<FacebookManager>.Instance.isFirstAppEvent)
		{
			return;
		}
		int level = GameGlobalData.NowPlayLevel;
		int step = 2;
		if (GameGlobalData.NowPlayLevel == 4)
		{
			level = 7;
			step = 4;
			InitialLaunchFunnelManager.isFirstLobby = true;
		}
		else if (GameGlobalData.NowPlayLevel == 5)
		{
			level = 9;
			step = 4;
		}
		else
		{
			// Levels 6 to 20 are numbered as level plus 5. Levels 6, 8 and 12 get special step
			// numbers, and all others use step 2.
			if (6 > GameGlobalData.NowPlayLevel || GameGlobalData.NowPlayLevel > 20)
			{
				return;
			}
			level = GameGlobalData.NowPlayLevel + 5;
			if (GameGlobalData.NowPlayLevel == 6)
			{
				step = 3;
			}
			else if (GameGlobalData.NowPlayLevel == 8)
			{
				step = 5;
			}
			else if (GameGlobalData.NowPlayLevel == 12)
			{
				step = 4;
			}
			else
			{
				step = 2;
			}
		}
		InitialLaunchFunnelManager.SendAppEvent(string.Format("{0:D2}-{1}. Level {2} : Cleared", level, step, GameGlobalData.NowPlayLevel));
	}

	/// <summary>
	/// Plain close: it cancels any running earn effect, sends the funnel event, and hands off to
	/// OnCloseTweenComplete when the close tween ends.
	/// </summary>
	public void Close()
	{
		if (this.isTween)
		{
			return;
		}
		if (!Singleton<FacebookManager>.Instance.isFBLogin)
		{
			Singleton<FacebookManager>.Instance.SendAppEventShareButton("2");
		}
		Singleton<GoodsEarnManager>.Instance.CancelEarnEffect();
		this.FacebookAppEvent();
		this.isTween = true;
		base.GetComponent<PopupTween>().ClosePopup(this.OnCloseTweenComplete);
	}

	/// <summary>
	/// Shared teardown for close paths that move on. It resets isShowPopup so the next showing
	/// credits rewards again, closes the friend rank view, and dispatches COMPLETE to listeners.
	/// </summary>
	private void BaseClosePopupCompleted()
	{
		this.isTween = false;
		this.Switch.SetActive(false);
		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
		this.isShowPopup = false;
		if (this.friendRankView != null)
		{
			this.friendRankView.OnClose();
		}
		this.DispatchEvent(EventDispatcher.COMPLETE);
	}

	public void OnCloseTweenComplete()
	{
		this.BaseClosePopupCompleted();
		// The input blocker is removed only when no popup state is left.
		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
		}
		// The last-level-clear push question is checked before the general one, and at most one is
		// shown. Each push popup continues into the share check when it closes, so the loading
		// popup still follows.
		if (Singleton<IosPushManager>.Instance.CheckLastLevelClearPushAsking(GameGlobalData.NowPlayLevel))
		{
			PopupSingleton<AskPushPopup>.Instance.popupType = AskPushPopup.Type.LAST_LEVEL_CLEAR;
			PopupSingleton<AskPushPopup>.Instance.ShowPopup(delegate
			{
				this.CheckSuccessShare(false, false, false);
			});
		}
		else if (Singleton<IosPushManager>.Instance.CheckLevelClearPushAsking(GameGlobalData.NowPlayLevel))
		{
			PopupSingleton<AskPushPopup>.Instance.popupType = AskPushPopup.Type.LEVEL_CLEAR;
			PopupSingleton<AskPushPopup>.Instance.ShowPopup(delegate
			{
				this.CheckSuccessShare(false, false, false);
			});
		}
		else
		{
			this.CheckSuccessShare(false, false, false);
		}
	}

	/// <summary>
	/// Decides whether a share offer comes before the loading popup. When the share manager is
	/// inactive, loading opens at once. Success milestones are checked before fail streaks, and a
	/// fail streak resets its counter when it is used. A no-more-move clear replaces NONE or
	/// CONTINUOUS_SUCCESS but not CONTINUOUS_FAIL. Either way, the loading popup opens exactly
	/// once, directly or from the share popup's callback.
	/// </summary>
	private void CheckSuccessShare(bool isRestart = false, bool isTreasure = false, bool isChampLeague = false)
	{
		if (!Singleton<MetaContentsManager>.Instance.hwShareManager.IsActivated)
		{
			PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(isRestart, isTreasure, isChampLeague);
			return;
		}
		SuccessSharePopup.ShareType shareType = SuccessSharePopup.ShareType.NONE;
		int shareCount = 0;
		if (!isChampLeague)
		{
			if (Singleton<MetaContentsManager>.Instance.hwShareManager.NormalSuccess.IsMultipleOf())
			{
				shareCount = Singleton<MetaContentsManager>.Instance.hwShareManager.NormalSuccess.Count;
				shareType = SuccessSharePopup.ShareType.CONTINUOUS_SUCCESS;
			}
			else if (Singleton<MetaContentsManager>.Instance.hwShareManager.NormalFail.IsGreater())
			{
				shareCount = Singleton<MetaContentsManager>.Instance.hwShareManager.NormalFail.Count;
				Singleton<MetaContentsManager>.Instance.hwShareManager.NormalFail.Reset();
				shareType = SuccessSharePopup.ShareType.CONTINUOUS_FAIL;
			}
		}
		else if (Singleton<MetaContentsManager>.Instance.hwShareManager.ChampSuccess.IsMultipleOf())
		{
			shareCount = Singleton<MetaContentsManager>.Instance.hwShareManager.ChampSuccess.Count;
			shareType = SuccessSharePopup.ShareType.CONTINUOUS_SUCCESS;
		}
		else if (Singleton<MetaContentsManager>.Instance.hwShareManager.ChampFail.IsGreater())
		{
			shareCount = Singleton<MetaContentsManager>.Instance.hwShareManager.ChampFail.Count;
			Singleton<MetaContentsManager>.Instance.hwShareManager.ChampFail.Reset();
			shareType = SuccessSharePopup.ShareType.CONTINUOUS_FAIL;
		}
		if (Singleton<MetaContentsManager>.Instance.hwShareManager.IsNoMoreMoveClear && shareType != SuccessSharePopup.ShareType.CONTINUOUS_FAIL)
		{
			shareType = SuccessSharePopup.ShareType.NO_MORE_MOVE;
		}
		if (shareType != SuccessSharePopup.ShareType.NONE)
		{
			PopupSingleton<SuccessSharePopup>.Instance.ShowPopup(shareType, shareCount, delegate
			{
				PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(isRestart, isTreasure, isChampLeague);
			});
			return;
		}
		PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(isRestart, isTreasure, isChampLeague);
	}

	/// <summary>
	/// Close path that stays in place. It adds the pending honor points to userInfo and zeroes them
	/// so they are not added again. Unlike BaseClosePopupCompleted, it leaves isShowPopup set and
	/// dispatches no COMPLETE event.
	/// </summary>
	public void TweenCompClose1()
	{
		this.isTween = false;
		this.Switch.SetActive(false);
		Singleton<NetworkManager>.Instance.userInfo.league_honor_point += this.tempHonorPoint;
		Singleton<NetworkManager>.Instance.userInfo.league_honor_point += this.tempHonorBuffPoint;
		this.tempHonorPoint = 0;
		this.tempHonorBuffPoint = 0;
		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
		}
	}

	/// <summary>
	/// Replay path after the challenge close. It hides the life and coin UI, spends one life, and
	/// opens loading with isRestart true.
	/// </summary>
	public void TweenCompCloseToPlay()
	{
		this.BaseClosePopupCompleted();
		Singleton<GameManager>.Instance.LifeUI.SetActive(false);
		Singleton<GameManager>.Instance.CoinUI.SetActive(false);
		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
		}
		Singleton<LifeManager>.Instance.RemoveOneLife();
		this.CheckSuccessShare(true, false, false);
	}

	public void OnNextLevelTweenComplete()
	{
		this.BaseClosePopupCompleted();
		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
		}
		// Only a frontier clear at or below skip_lobby_level goes straight into the next level.
		// Both the played level and the user level move up by one, and one life is spent. Every
		// other case goes through the normal non-restart path.
		if (Singleton<NetworkManager>.Instance.userInfo.game_level == GameGlobalData.NowPlayLevel)
		{
			int skip_lobby_level = GameGlobalData.skip_lobby_level;
			if (Singleton<NetworkManager>.Instance.userInfo.game_level <= skip_lobby_level)
			{
				GameGlobalData.NowPlayLevel++;
				Singleton<NetworkManager>.Instance.userInfo.game_level++;
				Singleton<LifeManager>.Instance.RemoveOneLife();
				// CheckSuccessShare opens the loading popup with isRestart true, after the share
				// offer when there is one.
				this.CheckSuccessShare(true, false, false);
				return;
			}
		}
		this.CheckSuccessShare(false, false, false);
	}

	/// <summary>
	/// Next-level close. It does not cancel the earn effect, unlike Close.
	/// </summary>
	public void NextButton()
	{
		if (this.isTween)
		{
			return;
		}
		if (!Singleton<FacebookManager>.Instance.isFBLogin)
		{
			Singleton<FacebookManager>.Instance.SendAppEventShareButton("3");
		}
		this.FacebookAppEvent();
		this.isTween = true;
		base.GetComponent<PopupTween>().ClosePopup(this.OnNextLevelTweenComplete);
	}

	public void OnChallengeButtonClick()
	{
		if (this.isTween)
		{
			return;
		}
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		this.CloseToChallenge();
	}

	/// <summary>
	/// Raises the frontier level only when the played level is the frontier, so calling it again
	/// after the first raise changes nothing.
	/// </summary>
	public void LevelUpForChallenge()
	{
		if (this.isTween)
		{
			return;
		}
		if (Singleton<NetworkManager>.Instance.userInfo.game_level == GameGlobalData.NowPlayLevel)
		{
			Singleton<NetworkManager>.Instance.userInfo.game_level++;
		}
	}

	/// <summary>
	/// Marks the coming run as a challenge reached from this popup. This makes InitPopup and
	/// SendAppEvent_CrystalComplete take their challenge branches on the next clear.
	/// </summary>
	public void CloseToChallenge()
	{
		if (this.isTween)
		{
			return;
		}
		this.isTween = true;
		GameGlobalData.isChallenge = true;
		GameGlobalData.showCrystalEarn = false;
		GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.CHALLENGE;
		base.GetComponent<PopupTween>().ClosePopup(this.TweenCompCloseToPlay);
	}

	private void StartCallback()
	{
	}

	/// <summary>
	/// Starts the close tween; TweenCompClose1 finishes it.
	/// </summary>
	public void Close1()
	{
		if (this.isTween)
		{
			return;
		}
		this.isTween = true;
		base.GetComponent<PopupTween>().ClosePopup(this.TweenCompClose1);
	}

	/// <summary>
	/// Quest pages sit at X 0, -405 and -810. Moving left from anywhere in [-405, 0) goes to 0.
	/// With three or more quests, a position in [-810, -405) or below -810 goes to -405. The ranges
	/// do not overlap, so at most one tween starts per press.
	/// </summary>
	public void LeftSlideButton()
	{
		if (this.isSlide || this.questCnt <= 1)
		{
			return;
		}
		Vector2 anchoredPosition = this.ContestList.anchoredPosition;
		if (anchoredPosition.x < 0f && this.ContestList.anchoredPosition.x >= -405f)
		{
			this.ContestList.DOAnchorPosX(0f, 0.5f, false).OnComplete(this.callbackSlideMove);
			this.isSlide = true;
		}
		if (this.questCnt < 3)
		{
			return;
		}
		Vector2 anchoredPosition2 = this.ContestList.anchoredPosition;
		if (anchoredPosition2.x < -405f && this.ContestList.anchoredPosition.x >= -810f)
		{
			this.ContestList.DOAnchorPosX(-405f, 0.5f, false).OnComplete(this.callbackSlideMove);
			this.isSlide = true;
		}
		if (this.ContestList.anchoredPosition.x < -810f)
		{
			this.ContestList.DOAnchorPosX(-405f, 0.5f, false).OnComplete(this.callbackSlideMove);
			this.isSlide = true;
		}
	}

	/// <summary>
	/// Moving right from 0 or above, or from between 0 and -405, goes to -405. With three or more
	/// quests, a position from -405 to -810 goes to -810. The tween has not moved the list yet when
	/// the later checks read the position, so they see the starting X.
	/// </summary>
	public void RightSlideButton()
	{
		if (this.isSlide || this.questCnt <= 1)
		{
			return;
		}
		Vector2 anchoredPosition = this.ContestList.anchoredPosition;
		if (anchoredPosition.x >= 0f)
		{
			this.ContestList.DOAnchorPosX(-405f, 0.5f, false).OnComplete(this.callbackSlideMove);
			this.isSlide = true;
		}
		Vector2 anchoredPosition2 = this.ContestList.anchoredPosition;
		if (anchoredPosition2.x < 0f && this.ContestList.anchoredPosition.x > -405f)
		{
			this.ContestList.DOAnchorPosX(-405f, 0.5f, false).OnComplete(this.callbackSlideMove);
			this.isSlide = true;
		}
		if (this.questCnt < 3)
		{
			return;
		}
		Vector2 anchoredPosition3 = this.ContestList.anchoredPosition;
		if (anchoredPosition3.x <= -405f && this.ContestList.anchoredPosition.x >= -810f)
		{
			this.ContestList.DOAnchorPosX(-810f, 0.5f, false).OnComplete(this.callbackSlideMove);
			this.isSlide = true;
		}
	}

	/// <summary>
	/// Clears the slide lock when a slide tween finishes, so the slide buttons work again.
	/// </summary>
	private void callbackSlideMove()
	{
		this.isSlide = false;
	}

	public GameObject Switch;

	public GameObject Main;

	public List<GameObject> listObj = new List<GameObject>();

	public Transform frameInlcudeLeague;

	public Transform frameNoLeague;

	/// <summary>
	/// True while an open or close tween runs. Every button handler returns early while it is set.
	/// </summary>
	private bool isTween;

	public Text levelText;

	public Text noMedalScoreText;

	public GameObject GoldFrame;

	public GameObject DefaultFrame;

	public GameObject Parents;

	public ScrollFriendRankView friendRankView;

	public GameObject MedalAni_A;

	public GameObject MedalAni_B;

	public GameObject ItemBuff;

	public Text medalBuffNumText;

	public GameObject MedalTagObject;

	/// <summary>
	/// Quest-present layout Y values, which Awake replaces with the scene positions.
	/// </summary>
	private float frameMedalPos = 55f;

	private float fxQuestMedal_A_Pos = -41f;

	private float fxQuestMedal_B_Pos = -48f;

	private float defaultFramePos = -31.7f;

	private float goldFramePos = -44.7f;

	/// <summary>
	/// Y values used when no quest is shown; they come only from these initializers.
	/// </summary>
	private float frameMedalPos_NoQuest = 9f;

	private float fxQuestMedal_A_Pos_NoQuest = -90f;

	private float fxQuestMedal_B_Pos_NoQuest = -97f;

	private float defaultFramePos_NoQuest = -3f;

	private float goldFramePos_NoQuest = -16f;

	/// <summary>
	/// Pooled trophy effect from SetTrophy, parented under Parents.
	/// </summary>
	private Transform fx1;

	private Transform fx2;

	/// <summary>
	/// Trophy tier from 1 to 4, set by SetTrophy and read by the honor-point math, ShowFX and
	/// ShowFX2.
	/// </summary>
	private int starPoint;

	/// <summary>
	/// Set by the first InitPopup of a showing and cleared by BaseClosePopupCompleted.
	/// </summary>
	private bool isShowPopup;

	/// <summary>
	/// Pending honor points that TweenCompClose1 adds to userInfo; ShowMedalAni zeroes them.
	/// </summary>
	private int tempHonorPoint;

	/// <summary>
	/// Buff points worked out in InitPopup. They are zeroed once credited there, so only a later
	/// pending amount reaches TweenCompClose1.
	/// </summary>
	private int tempHonorBuffPoint;

	[Header("EarnEffect")]
	public Transform effectStartPos;

	[SerializeField]
	[Header("STRING_ID")]
	private string strID_Level;

	public GameObject QuestSlotObject;

	public GameObject QuestSlotItem;

	public DynamicScrollRect dynamicScrollRect;

	public float ItemHeightSize;

	public float ItemHeightSpacing;

	public RectTransform ContestList;

	public GameObject LeftSlideObject;

	public GameObject RightSlideObject;

	public Transform trFrameMedal;

	public Transform trFrameNoMedal;

	public Animator champFXAnimator;

	/// <summary>
	/// Number of quest pages. At 1 or fewer the slide buttons do nothing, and below 3 only the
	/// first two pages are reachable.
	/// </summary>
	private int questCnt;

	/// <summary>
	/// Set while a quest slide tween runs, so the slide buttons ignore presses until
	/// callbackSlideMove clears it.
	/// </summary>
	private bool isSlide;
}
