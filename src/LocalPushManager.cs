/*
 * Schedules the game's local notifications whenever the app loses focus or quits, and reports taps
 * on them as analytics events. Start calls Initialize, which hooks the click callback and starts
 * the notification manager; until then ShowLocalNotification and AllCancelNoti do nothing. On
 * focus loss or quit, pending notifications are cleared and SetLocalNoti rebuilds the set from the
 * current lives, quest, league and free-gacha state. Each kind passes its integer id through
 * ShowLocalNotification, which picks the text and schedules it. On focus return, pending
 * notifications are cleared again. A tapped notification's id comes back to SendLocalPushAppEvent,
 * which maps it to a tag and logs it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;
using DG.Tweening;
using UTNotifications;

public class LocalPushManager : Singleton<LocalPushManager>
{
    /// <summary>
    /// Each constant is both the switch key for the message text and the notification id handed to
    /// the scheduler. The same id comes back on click and is mapped to an event tag, so the values
    /// must stay distinct.
    /// </summary>
    private const int FullLife = 1;
    private const int AppExitAfter24H = 2;
    private const int AppExitAfter48H = 3;
    private const int AppExitAfter96H = 4;
    private const int OneLife = 5;
    /// <summary>
    /// Test has no case in SendLocalPushAppEvent, so a tap on it is reported as Unknown.
    /// SetLocalNoti never schedules it.
    /// </summary>
    private const int Test = 6;
    private const int FirstLaunchAfter4H = 7;
    private const int MissGetQuestReward = 8;
    private const int StartLeague = 9;
    private const int EndLeagueBefore2Hours = 10;
    private const int EndLeague = 11;
    private const int VIP_AppExitAfter48H = 12;
    private const int FreeGachaForget = 13;
    private const int FreeGachaRechargeComplete = 14;
    
    private float startedTime;
    /// <summary>
    /// pausedTime and resumedTime hold seconds from Time.realtimeSinceStartup and are compared on
    /// focus return to measure the time away. pausedTime starts at zero, so a first focus gain more
    /// than six hours after startup also counts as a long absence.
    /// </summary>
    private float pausedTime;
    private float resumedTime;
    /// <summary>
    /// This flag gates ShowLocalNotification and AllCancelNoti; both return without effect while it
    /// is false.
    /// </summary>
    public bool isInitialized;
    private bool isVip;
    
    protected LocalPushManager() { }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Start calls this. The click handler is attached to Manager.Instance before its
    /// Initialize(true) call, and the flag is raised only after both have run.
    /// </summary>
    public void Initialize()
    {
        InitAOS();
        isInitialized = true;
    }

    private void InitAOS()
    {
        Manager.Instance.OnNotificationClicked += OnNotificationClicked;
        Manager.Instance.Initialize(true);
    }

    /// <summary>
    /// Receives taps on scheduled notifications. The id is the pushType that ShowLocalNotification
    /// passed to the scheduler, so it matches the constants above.
    /// </summary>
    private void OnNotificationClicked(ReceivedNotification notification)
    {
		Debug.LogFormat("[TP PUSH] LocalClick Title {0}  Text {1}  id {2}  userData{3}",
			   notification.title,
			   notification.text,
			   notification.id,
			   notification.userData);
		SendLocalPushAppEvent(notification.id, notification.text);
    }

	/// <summary>
	/// Builds and sends the tap analytics event, and sends nothing while userInfo is null. The id
	/// picks a PUSH_ID tag, and any id without a case gives Unknown. The notification text goes in
	/// as PUSH_MESSAGE, followed by the player stats.
	/// </summary>
	private void SendLocalPushAppEvent(int id, string msg)
	{
		if (NetworkManager.Instance.userInfo == null)
			return;
		
		//	append_information - PUSH_ID, PUSH_MESSAGE
		Dictionary<string, object> append_information = new Dictionary<string, object>();
		// local PUSH AppEvent
		string push_id = string.Empty;
		switch (id)
		{
			case FullLife:
				push_id = "LIFE_LEFT_FULL";
				break;
			case AppExitAfter24H:
				push_id = "RETENTION_24HOUR";
				break;
			case AppExitAfter48H:
				push_id = "RETENTION_48HOUR";
				break;
			case AppExitAfter96H:
				push_id = "RETENTION_72HOUR";
				break;
			case OneLife:
				push_id = "LIFE_LEFT_1";
				break;
			case FirstLaunchAfter4H:
				push_id = "FirstLaunchAfter4H";
				break;
			case MissGetQuestReward:
				push_id = "QUEST_BEFORE_REWARD";
				break;
			case StartLeague:
				push_id = "LEAGUE_START";
				break;
			case EndLeagueBefore2Hours:
				push_id = "LEAGUE_BEFORE_END";
				break;
			case EndLeague:
				push_id = "LEAGUE_END";
				break;
			case VIP_AppExitAfter48H:
				push_id = "VIP_48HOUR";
				break;
			case FreeGachaForget:
				push_id = "FORGET_GACHA";
				break;
			case FreeGachaRechargeComplete:
				push_id = "CHARGE_GACHA";
				break;
			default:
				push_id = "Unknown";
				break;
		}

		append_information["PUSH_ID"] = push_id;
		append_information["PUSH_MESSAGE"] = msg;

		//Log Param
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.PLAYER_LEVEL_HIGHEST_PLAYABLE);
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.PLAYER_STAGE_HIGHEST_PLAYABLE);
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.DID_PLAYER_EVER_PAY);
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.PLAYER_DAYS_SINCE_INSTALL);
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.PLAYER_DAYS_SINCE_LAST_PURCHASE);
		// Total spend is written straight from userInfo.pay_price instead of through SetParam, in
		// among the other player stats.
		append_information["PLAYER_TOTAL_SPENT_IN_DOLLAR"] = NetworkManager.Instance.userInfo.pay_price;
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.PLAYER_TOTAL_PURCHASE_COUNT);
		//log after run app
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.TIME_STAMP_DAY);
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.TIME_STAMP_TIME_IN_A_DAY);
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.PLAYER_UID);
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.PLAYER_LOGGED_IN_AS);
		AppEventParam.AppEventParameters.SetParam(append_information, AppEventParam.ParamType.PLATFORM);
		
		//LogEvent
		FacebookManager.Instance.SendAppEvent("PUSH_NOTI_LOCAL_OPENED_M", 0f, append_information);
	}

	/// <summary>
	/// Focus loss and focus return both clear pending notifications. On loss a fresh set is
	/// scheduled from the current state; on return none are left to fire during play. Cancelling
	/// before SetLocalNoti keeps an earlier pause's schedule from piling onto the new one.
	/// </summary>
	void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus)
        {
            Debug.Log("OnApplicationFocus " + focusStatus);
            pausedTime = Time.realtimeSinceStartup;
            AllCancelNoti();                       
            SetLocalNoti();

            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE &&
                POPUP_DEFINE.GetNowPopupState() == 0 &&
                GameGlobalData.INGAME_STATE == GameGlobalData.GAME_PLAY &&
                !GameGlobalData.isUseInGameItem &&
                PopupSingleton<InGameOptionPopup>.Instance != null)
            {
            }
        }
        else
        {
            resumedTime = Time.realtimeSinceStartup;

			// 21600 seconds is six hours. Only in the lobby or in-game scene does an absence that
			// long clear isShowCoinSaleInfo and ask NetworkManager to check the sale data again.
			if ((resumedTime - pausedTime) > 21600f)
			{
				if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE ||
					GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
				{
					GameGlobalData.isShowCoinSaleInfo = false;
					Singleton<NetworkManager>.Instance.CheckSaleData();
				}
			}

			AllCancelNoti();
		}
    }

	/// <summary>
	/// Quit does the same cancel-then-schedule as focus loss, after the base singleton's quit
	/// handling.
	/// </summary>
	public override void OnApplicationQuit()
    {
		base.OnApplicationQuit();
		AllCancelNoti();
		SetLocalNoti();
    }

    /// <summary>
    /// Schedules each notification the current state calls for, each with a delay in seconds from
    /// now. The lives, quest, league and gacha parts depend on their objects being present and skip
    /// quietly when they are not; the exit reminders depend only on the localpush_exit flag.
    /// </summary>
    private void SetLocalNoti()
    {
		int timeGap;
		// The lives as they are now; at quit LifeManager.Instance is already gone (its own OnApplicationQuit may run first).
		LifeManager lives = FindObjectOfType<LifeManager>();
        if (lives != null)
        {
            //라이프 가득

            if (lives.life < 5)
            {
                if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE ||
                    GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                {
                    // Each life below 4 adds 1200 seconds on top of restTime. With life 2 and
                    // restTime 300, the full-life push fires in (4-2)*1200+300 = 2700 seconds;
                    // with life 4 it is just restTime.
                    timeGap = (4 - lives.life) * 1200 + lives.restTime;
                    if (GameGlobalData.localpush_life == 1)
                    {
                        ShowLocalNotification(FullLife, timeGap);
					}
                }
            }

            //1Life 남았을 때
            if (lives.life == 0)
            {
                // With zero lives both pushes are scheduled. For example, life 0 and restTime 600
                // give OneLife at 600 seconds and FullLife at 4*1200+600 = 5400 seconds.
                if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE ||
                   GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                {                   
                    if (GameGlobalData.localpush_life == 1)
                    {
						ShowLocalNotification(OneLife, lives.restTime);
					}
                }
            }
        }

        // The delays are in seconds: 86400 is one day, 172800 is two days and 259200 is three
        // days.
        var appExitAfter24HInterval = 86400;

		var appExitAfter48HInterval = 172800;
        var appExitAfter96HInterval = 259200;

        if (GameGlobalData.localpush_exit == 1)
        {
            ShowLocalNotification(AppExitAfter24H, appExitAfter24HInterval);

			// VIP users get the 48-hour reminder as a repeating notification under their own id;
			// others get the one-shot version. Both use the same 172800-second delay.
			if (NetworkManager.Instance != null &&
				NetworkManager.Instance.userInfo != null &&
				NetworkManager.Instance.userInfo.IsVIP())
			{
				ShowLocalNotification(VIP_AppExitAfter48H, appExitAfter48HInterval, true);
			}
			else
			{
				ShowLocalNotification(AppExitAfter48H, appExitAfter48HInterval);
			}            

            ShowLocalNotification(AppExitAfter96H, appExitAfter96HInterval);
        }

        // The four-hours-after-launch push is considered only while the global flag is set and
        // GetFirst4Hours() returns 0.
        if (GameGlobalData.localpush4HourFlag && LocalDataManager.Instance != null && LocalDataManager.Instance.GetFirst4Hours() == 0)        
        {
            //설치시간으로부터 4시간 후의 시간
            string dt4HourAfterInstall = LocalDataManager.Instance.GetDT4HourAfterInstall();
            if (string.IsNullOrEmpty(dt4HourAfterInstall))
            {
                // The target moment is computed once from AppLaunchTime and stored as the
                // DateTime.ToBinary value in text. Later calls parse it back and reuse the same
                // moment instead of moving it forward.
                var capturedTime4HourLater = GameGlobalData.AppLaunchTime.AddSeconds(GameConstant.ONE_HOUR * 4);
                var binary = capturedTime4HourLater.ToBinary();
                dt4HourAfterInstall = binary.ToString();
                LocalDataManager.Instance.SetDT4HourAfterInstall(dt4HourAfterInstall);
            }

            long loadBinaryTime = long.Parse(dt4HourAfterInstall);
            DateTime after4Hour = DateTime.FromBinary(loadBinaryTime);

			// Once that moment has passed, SetFirst4Hours is called and nothing is scheduled.
			// Before it, the remaining whole seconds, clamped to zero, become the delay; a target
			// 90 minutes away gives 5400.
			if(DateTime.Now > after4Hour)
			{
				LocalDataManager.Instance.SetFirst4Hours();
			}
			else
			{
				var timeIntervalFromNow = (int)(after4Hour - DateTime.Now).TotalSeconds;
                timeIntervalFromNow = Math.Max(0, timeIntervalFromNow);

				if (GameGlobalData.localpush_exit == 1)
				{
					ShowLocalNotification(FirstLaunchAfter4H, timeIntervalFromNow);
				}
			}
        }

        if (NetworkManager.Instance != null)
        {          
            //퀘스트 리워드
            if (NetworkManager.Instance.questInfoList != null)
            {
                bool isComplete = false;
                for (int i = 0; i < NetworkManager.Instance.questInfoList.Count; i++)
                {
                    // A quest counts as complete when process_value divided by q_goal_num reaches
                    // 1. Any one such quest, or an extraGoalProcess of 3 or more, is enough for a
                    // single reminder 180 seconds out.
                    if ((NetworkManager.Instance.questInfoList[i].process_value / NetworkManager.Instance.questInfoList[i].q_goal_num) >= 1)
                        isComplete = true;
                }

                if (NetworkManager.Instance.questExtraInfo != null && NetworkManager.Instance.questExtraInfo.extraGoalProcess >= 3)
                    isComplete = true;

                // This quest reminder is gated by localpush_league, the same flag that gates the
                // league pushes.
                if (isComplete && GameGlobalData.localpush_league == 1)
                {
                    // 180초후 처리
                    ShowLocalNotification(MissGetQuestReward, 180);
                }
            }

            // League pushes need a league_type of 1 or more and a positive leagueEndTime. Their
            // delays are leagueEndTime minus the current UTC timestamp from
            // GameUtils.ConvertToTimestamp.
            if (NetworkManager.Instance.userInfo != null && NetworkManager.Instance.userInfo.league_type >= 1)
            {
                if (NetworkManager.Instance.leagueEndTime > 0)
                {
                    if (GameGlobalData.localpush_league == 1  )
                    {
                        ShowLocalNotification(EndLeague, NetworkManager.Instance.leagueEndTime - GameUtils.ConvertToTimestamp(DateTime.UtcNow), false);
                    }
                    //league 종료 2시간 전
                    if ( (NetworkManager.Instance.leagueEndTime - GameUtils.ConvertToTimestamp(DateTime.UtcNow) - 7200) > 0 &&
                        GameGlobalData.localpush_league == 1)
                    {
                        // With 10000 seconds left, the end push is set for 10000 seconds and this
                        // one for 10000-7200 = 2800. With 7200 or fewer seconds left, only the end
                        // push is scheduled.
                        ShowLocalNotification(EndLeagueBefore2Hours, NetworkManager.Instance.leagueEndTime - GameUtils.ConvertToTimestamp(DateTime.UtcNow) - 7200);
                    }
                }
            }

            // Gacha pushes are scheduled only while isSuccessGachaNetwork is set. A remaining time
            // of zero or less gives the reminder after 60 seconds; otherwise the recharge push
            // fires when freeGachaRemaintime runs out.
            if (GameGlobalData.isSuccessGachaNetwork)    //서버 통신 가능시 푸시 보냄
            {               

                if (NetworkManager.Instance.freeGachaRemaintime <= 0)
                {
					// 1분 후 처리
					
					ShowLocalNotification(FreeGachaForget, 60);
				}
                else
                {
					ShowLocalNotification(FreeGachaRechargeComplete, NetworkManager.Instance.freeGachaRemaintime);
				}
            }
        }
    }

    /// <summary>
    /// Picks the title and text for pushType and schedules the notification second seconds from
    /// now, using pushType as its id. Most cases first probe the key with GetStringLocalPush. When
    /// that returns empty they use a built-in English line; otherwise the text comes from GetStr
    /// for the same key. Without a LocaleManager instance the built-in line is used.
    /// </summary>
    public void ShowLocalNotification(int pushType, int second, bool isRepeat = false)
    {
		if (!isInitialized)
			return;

        string title = "Home Story";
		string description = string.Empty;

        switch (pushType)
        {
            case FullLife:
                if(Singleton<LocaleManager>.Instance != null)
                {
                    if(Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Local_Life_Full") == string.Empty)
                    {
                        description = " You've got a full life! It's time to start the party!";
                    }
                    else
                    {
                        // The heart string is passed as the format argument of the localized
                        // full-life text.
                        description = string.Format(Singleton<LocaleManager>.Instance.GetStr("Push_Description_Local_Life_Full"), "❤❤❤❤❤");
                    }
                   
                }         
                else
                {
                    description = "You've got a full life! It's time to start the Toy Party!\uFE0F";
                }

				break;

            case AppExitAfter24H:
				if(Singleton<LocaleManager>.Instance != null)
                {
					if(Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Local_End_24Hour") == string.Empty)
                    {
						description = "Donna: Joyce misses you! Hurry back and play with her!";
					}
                    else
                    {
						description = string.Format(Singleton<LocaleManager>.Instance.GetStr("Push_Description_Local_End_24Hour"));
					}																				
				}         
                else
                {
					description = "Donna: Joyce misses you! Hurry back and play with her!";
				}

				break;

            case AppExitAfter48H:
                if (Singleton<LocaleManager>.Instance != null)
                {
					if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Local_End_48Hour") == string.Empty)
					{
						description = "Donna: Joyce can't remember the last time she saw you! Hurry back and play with her!";
					}
					else
					{
						description = string.Format(Singleton<LocaleManager>.Instance.GetStr("Push_Description_Local_End_48Hour"));
					}
				}
                else
                {
                    description = "Donna: Joyce can't remember the last time she saw you! Hurry back and play with her!";
                }

				break;

            case AppExitAfter96H:
				if (Singleton<LocaleManager>.Instance != null)
				{
					if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Local_End_72Hour") == string.Empty)
					{
						description = "Donna: Feeling bored? Come visit my apartment!";
					}
					else
					{
						description = string.Format(Singleton<LocaleManager>.Instance.GetStr("Push_Description_Local_End_72Hour"));
					}
				}
                else
                {
					description = "Donna: Feeling bored? Come visit my apartment!";
				}
				break;

            case OneLife:
                if (Singleton<LocaleManager>.Instance != null)
                {
                    if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Local_Life_One") == string.Empty)
                    {
                        description = "Donna: You just got one life! Let's hurry back and play!";
                    }
                    else
                    {
                        description = string.Format(Singleton<LocaleManager>.Instance.GetStr("Push_Description_Local_Life_One"));
                    }
                }
                else
                {
					description = "Donna: You just got one life! Let's hurry back and play!";
				}
                break;

            case Test:
                // Test uses a fixed title and text with no locale lookup.
                title = "테스트 유저 !!!!❤❤❤✨";
                description = "오레오 제가 안먹었어!!❤❤✨";
                break;

            case FirstLaunchAfter4H:
                if(Singleton<LocaleManager>.Instance != null)
                {
					if(Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Local_End_4Hour") == string.Empty)
                    {
						description = "Donna: Feeling bored? Come visit my apartment!";
					}
                    else
					{
						description = string.Format(Singleton<LocaleManager>.Instance.GetStr("Push_Description_Local_End_4Hour"), "❤", "❤");
					}
				}
                else
                {
                    description = "Donna: Feeling bored? Come visit my apartment!";
                }
                      
                break;

            case MissGetQuestReward:
				if (Singleton<LocaleManager>.Instance != null)
				{
					if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Local_Quest_Reward") == string.Empty)
					{
						description = "You forgot to get your Quest Reward! Come claim it now!";
					}
					else
					{
						description = string.Format(Singleton<LocaleManager>.Instance.GetStr("Push_Description_Local_Quest_Reward"), "❤");
					}
				}
                else
                {
					description = "You forgot to get your Quest Reward! Come claim it now!";
				}
				break;

            case StartLeague:
                if (Singleton<LocaleManager>.Instance != null)
                {
                    // The league cases test for a non-empty result instead of an empty one, with
                    // the same outcome as the other cases.
                    if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_League_Started") != string.Empty)
                    {
                        description = Singleton<LocaleManager>.Instance.GetStr("Push_Description_League_Started");
                    }
                    else
                    {
                        description = "Contest started! Participate in the Medal Collection Contest!";
                    }
                }
                else
                {
                    description = "Contest started! Participate in the Medal Collection Contest!";
                }
                break;
            case EndLeagueBefore2Hours:
                if (Singleton<LocaleManager>.Instance != null)
                {
                    if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_League_Inducement") != string.Empty)
                    {
						description = Singleton<LocaleManager>.Instance.GetStr("Push_Description_League_Inducement");
                    }
                    else
                    {
                        description = "Contest ends soon! Come collect more medals!";
                    }
                }
                else
                {
               		description = "Contest ends soon! Come collect more medals!";
                }
                break;

            case EndLeague:
                if (Singleton<LocaleManager>.Instance != null)
                {
                    if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_League_Ended") != string.Empty)
                    {
						description = Singleton<LocaleManager>.Instance.GetStr("Push_Description_League_Ended");
                    }
                    else
                    {
                        description = "Contest ended! Check your rankings and rewards!";
                    }
                }
                else
                {
                    description = "Contest ended! Check your rankings and rewards!";
                }
                break;

            case VIP_AppExitAfter48H:
				if (Singleton<LocaleManager>.Instance != null)
				{
					// Unity's integer Random.Range excludes its upper bound, so rand runs from 1
					// to 5 and picks one of five message variants each time this is scheduled.
					int rand = UnityEngine.Random.Range(1, 6);
					string pushKey = string.Empty;
					string pushMessage = string.Empty;

					// SetLocalNoti reaches this case only after checking that userInfo is non-null
					// and VIP. A user with a non-empty fname gets the first key family, whose text
					// takes the name as its format argument; others get the Guest_ family, used as
					// it is. In either branch a missing key falls back to a fixed line, and the
					// break leaves the switch at once.
					if (!string.IsNullOrEmpty(NetworkManager.Instance.userInfo.fname))
					{
						pushKey = string.Format("Push_Description_VIP_Local_Facebook_{0}", rand);
						pushMessage = Singleton<LocaleManager>.Instance.GetStringLocalPush(pushKey);
						if (string.IsNullOrEmpty(pushMessage))
						{
							description = "Joyce is throwing a tantrum because she misses you! Could you come play?";
							break;
						}
						else
						{
							pushMessage = Singleton<LocaleManager>.Instance.GetStr(pushKey);
						}

						description = string.Format(pushMessage, NetworkManager.Instance.userInfo.fname);
					}
					else
					{
						pushKey = string.Format("Push_Description_VIP_Local_Guest_{0}", rand);
						pushMessage = Singleton<LocaleManager>.Instance.GetStringLocalPush(pushKey);
						if (string.IsNullOrEmpty(pushMessage))
						{
							description = "Joyce is throwing a tantrum because she misses you! Could you come play?";
							break;
						}
						else
						{
							pushMessage = Singleton<LocaleManager>.Instance.GetStr(pushKey);
						}

						description = pushMessage;
					}
				}
                else
                {
                    description = "Joyce is throwing a tantrum because she misses you! Could you come play?";
                }
                break;

            // The gacha cases also replace the default title, each from its own key with the same
            // empty-check fallback as the description.
            case FreeGachaForget:
				if (Singleton<LocaleManager>.Instance != null)
				{
					if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Free_Gacha_Forget") == string.Empty)
					{
						description = "Contest ended! Check your rankings and rewards!";
					}
					else
					{
						description = Singleton<LocaleManager>.Instance.GetStr("Push_Description_Free_Gacha_Forget");
					}

					if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Title_Free_Gacha_Forget") == string.Empty)
					{
						title = "Contest ended! Check your rankings and rewards!";
					}
					else
					{
						title = Singleton<LocaleManager>.Instance.GetStr("Push_Title_Free_Gacha_Forget");
					}
				}
                else
                {
					description = "Contest ended! Check your rankings and rewards!";
					title = "Contest ended! Check your rankings and rewards!";
				}
                break;

            case FreeGachaRechargeComplete:
				if (Singleton<LocaleManager>.Instance != null)
				{
					if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Description_Free_Gacha_Recharge_Complete") == string.Empty)
					{
						description = "Contest ended! Check your rankings and rewards!";
					}
					else
					{
						description = Singleton<LocaleManager>.Instance.GetStr("Push_Description_Free_Gacha_Recharge_Complete");
					}

					if (Singleton<LocaleManager>.Instance.GetStringLocalPush("Push_Title_Free_Gacha_Recharge_Complete") == string.Empty)
					{
						title = "Contest ended! Check your rankings and rewards!";
					}
					else
					{
						title = Singleton<LocaleManager>.Instance.GetStr("Push_Title_Free_Gacha_Recharge_Complete");
					}
				}
                else
                {
					description = "Contest ended! Check your rankings and rewards!";
					title = "Contest ended! Check your rankings and rewards!";
				}
				break;
        }

		// An empty description, as from a pushType with no case, stops here before anything is
		// scheduled.
		if (string.IsNullOrEmpty(description))
			return;

		// A repeating push uses second both as the first delay and as the interval. The VIP
		// 48-hour reminder therefore recurs every 172800 seconds until it is cancelled.
		if (isRepeat)
		{
			Manager.Instance.ScheduleNotificationRepeating(second, second, title, description, pushType);
		}
		else
		{
			Manager.Instance.ScheduleNotification(second, title, description, pushType);
		}
    }

    /// <summary>
    /// Clears all scheduled notifications through Manager.Instance. Before Initialize it only logs,
    /// so a pause that early leaves nothing cancelled.
    /// </summary>
    private void AllCancelNoti()
    {
        if (!isInitialized)
        {
            Debug.Log("AllCancelNoti in not initialized");
            return;
        }

		Manager.Instance.CancelAllNotifications();
    }
}
