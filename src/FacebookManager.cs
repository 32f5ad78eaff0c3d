/*
 * Builds analytics event payloads for the initial-launch funnel and for level start, clear,
 * move-pack clear and fail. Each public method fills a string-keyed dictionary from game-wide
 * state (GameGlobalData, NetworkManager.Instance.userInfo, LocalDataManager, LifeManager) and
 * hands it to SendAppEvent or SendHomeStoryAppEvent under a fixed event name. Level start updates
 * the per-level play counters held by LocalDataManager, level fail updates the fail counters, and
 * the fail and clear methods share continueFailCount to count consecutive failures. The funnel
 * method keeps pastStep and timeLastStep between calls, so step order and repeats change what it
 * reports.
 */
using Facebook.Unity;
using FormulaBase;
using GamePlayEnum;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public partial class FacebookManager : Singleton<FacebookManager>
{
	/// <summary>
	/// Runs only while isFirstAppEvent is set. A step string is reported once per pastStep
	/// lifetime, except the level cleared and level failed steps, which repeat. Time since launch
	/// is measured from m_TempBox.dateTimeLoadGame, and time since the last step from timeLastStep.
	/// </summary>
	public void SendAppEventInitialLaunchFunnel(string stepIndex, InitialLaunchFunnelParameter param, int level = 0)
	{
		//첫 링크 액션로딩때 사용하지 않음
		if(!isFirstAppEvent)
		{
			return;
		}

		Dictionary<string, object> eventParameters = new Dictionary<string, object>();        
		string stepValue = stepIndex;

		// The two outcome steps skip the duplicate check and are never added to pastStep, so they
		// can be sent any number of times.
		if (stepIndex == "90. Level Cleared" || stepIndex == "91. Level Failed")
		{

		}
		else
		{
			// A repeated step returns here before any parameter is built or any timer is touched.
			if (pastStep.Contains(stepIndex))
			{
				return;
			}
			pastStep.Add(stepIndex);
		}

		eventParameters["STEP"] = stepValue;
		
		switch(param)
		{
		case InitialLaunchFunnelParameter.Null: eventParameters["PARAMETER"] = "N/A"; break;
		case InitialLaunchFunnelParameter.Guest: eventParameters["PARAMETER"] = "Guest"; break;
		case InitialLaunchFunnelParameter.Facebook: eventParameters["PARAMETER"] = "Facebook"; break;
		case InitialLaunchFunnelParameter.Level: eventParameters["PARAMETER"] = level.ToString(); break;
		// StepValue reports the second-to-last entry of pastStep. The current step was just added,
		// so this is the step recorded before it. For example, with pastStep holding "10. A" and
		// then "20. B", sending "20. B" reports "10. A".
		case InitialLaunchFunnelParameter.StepValue: eventParameters["PARAMETER"] = pastStep[pastStep.Count-2]; break;//이전 step값
		}

		//퍼널 소요된 전체 시간
		TimeSpan timeElapsedSinceLaunch = DateTime.Now - m_TempBox.dateTimeLoadGame;
		// A negative span, such as after the device clock moves backwards, is clamped to 0 before
		// the cast to whole seconds.
		eventParameters["TIME_ELAPSED_SINCE_LAUNCH_IN_SECONDS"] = Mathf.Max( 0, ( int )timeElapsedSinceLaunch.TotalSeconds );

		float duration;
		// For these three steps the step timer is neither read nor reset, and no server count is
		// sent. The next normal step is therefore timed from the last normal step.
		if (stepIndex == "81. No More Lives" ||
			stepIndex == "90. Level Cleared" ||
			stepIndex == "91. Level Failed")
		{
			eventParameters["TIME_ELAPSED_SINCE_LAST_STEP_IN_SECONDS"] = 0;
			duration = 0.0f;
		}
		else
		{
			// The elapsed time is taken before timeLastStep is reset, so each normal step is timed
			// against the previous normal one.
			TimeSpan timeElapsedSinceLastStep = DateTime.Now - timeLastStep;
			timeLastStep = DateTime.Now;

            // The value is clamped to 0 and truncated for the event parameter (for example, 7.8
            // seconds gives 7). The float duration keeps the fraction and is also sent to
            // NetworkManager as text.
            float ElapsedSecond = Mathf.Max(0.0f, (float)timeElapsedSinceLastStep.TotalSeconds);
            eventParameters["TIME_ELAPSED_SINCE_LAST_STEP_IN_SECONDS"] = (int)ElapsedSecond;
            duration = Mathf.Max(0.0f, ElapsedSecond);

            //우리 서버전송
            NetworkManager.Instance.SendOurServerCount(stepValue, duration.ToString());
        }

		//Facebook Login 하였는가
		if(FacebookManager.Instance.isFBLogin)
		{
			eventParameters["PLAYER_LOGGED_IN_AS"] = "Facebook";
		}
		else
		{
			eventParameters["PLAYER_LOGGED_IN_AS"] = "Guest";
		}

		if (Version_TP.Instance.Device_Text == "android")
		{
			eventParameters["PLATFORM"] = "Mobile Android";
		}
		else
		{
			eventParameters["PLATFORM"] = "Mobile Amazon";
		}

		// Duration is 0 for the three special steps and the clamped seconds since the last step
		// otherwise.
		SendAppEvent("INITIAL_LAUNCH_FUNNEL_M_5", duration, eventParameters);
	}
	
	/// <summary>
	/// Shares the isFirstAppEvent gate but has no duplicate check and always sends duration 0. Only
	/// the "101. Level Failed" step carries a PARAMETER, which is the player's game_level from the
	/// server profile.
	/// </summary>
	public void INITIAL_LAUNCH_FUNNEL_M(string value)
	{
		//첫 링크 액션로딩때 사용하지 않음
		if(!isFirstAppEvent)
		{
			return;
		}
		
		Dictionary<string, object> eventParameters = new Dictionary<string, object>();
		
		string _EVENT_NAME = "INITIAL_LAUNCH_FUNNEL_M";
		
		eventParameters["STEP"] = value;
		
		//레벨 실패
		if(value.Equals("101. Level Failed"))
		{
			eventParameters["PARAMETER"] = NetworkManager.Instance.userInfo.game_level.ToString();
		}
		
		float duration = 0.0f;
		
		SendHomeStoryAppEvent(_EVENT_NAME, duration, eventParameters);
	}

	/// <summary>
	/// Does nothing unless Version_TP reports a dev build. It posts a JSON payload to a webhook,
	/// with the event name as the body and one info entry per field. It sends once and does not
	/// handle the response.
	/// </summary>
	private static void SendHomstoryEventToJandi(string eventName, float? valueToSum = null, Dictionary<string, object> dicParam = null)
	{
		if (Version_TP.Instance.isDevVersion == false)
			return;

		string url = "https://wh.jandi.com/connect-api/webhook/WEBHOOK_ID/WEBHOOK_TOKEN";

		var req = new BestHTTP.HTTPRequest(new Uri(url), BestHTTP.HTTPMethods.Post);

		req.AddHeader("Accept"   , "application/vnd.tosslab.jandi-v2+json");
		req.AddHeader("Content-Type" , "application/json");
		
		JandiAppEvent JandiAppEvent = new JandiAppEvent();
		JandiAppEvent.body = eventName;
		JandiAppEvent.connectColor = "#FAC11B";
		JandiAppEvent.connectInfo = new List<JandiConnectInfo>();

		if (NetworkManager.Instance.userInfo != null)
		{
			JandiAppEvent.connectInfo.Add(new JandiConnectInfo("CA_UID", NetworkManager.Instance.userInfo.ca_uid));
		}

		// "_vts" carries the sum value as text, or the literal string "null" when no value is
		// given.
		JandiAppEvent.connectInfo.Add(new JandiConnectInfo("_vts", valueToSum == null ? "null" : valueToSum.ToString()));

		if (dicParam != null)
		{
			foreach (var key in dicParam.Keys)
			{
				// Entries with a null value are skipped, so ToString is only called on non-null
				// parameters.
				if (dicParam[key] == null)
					continue;

				JandiAppEvent.connectInfo.Add(new JandiConnectInfo(key, dicParam[key].ToString()));
			}
		}

		// JsonWriter serializes the JandiAppEvent object. The string is then sent as UTF-8 bytes
		// in the raw request body.
		string jsonstr = JsonWriter.Serialize(JandiAppEvent);

		byte[] JsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonstr.ToCharArray());

		req.RawData = JsonBytes;
		req.Send();

	}
	
	//LEVEL_START_M_1
	private string GetStringGoal(CollectObject obj)
	{
		// Maps a collect goal to a display label. The empty string is returned when neither the
		// block type nor the obstacle type matches any case.
		string strGoal = string.Empty;
		
		if (obj.collectObjectType.blockType == HexaObjectDefine.BlockType.Normal)
		{
			strGoal = "Normal Block";
		}
		else if (obj.collectObjectType.blockType == HexaObjectDefine.BlockType.Boomerang)
		{
			strGoal = "Boomerang Block";
		}
		else if (obj.collectObjectType.blockType == HexaObjectDefine.BlockType.HorizontalRocket)
		{
			strGoal = "Rocket Block";
		}
		else if (obj.collectObjectType.blockType == HexaObjectDefine.BlockType.VerticalRocket)
		{
			strGoal = "Rocket Block";
		}
		else if (obj.collectObjectType.blockType == HexaObjectDefine.BlockType.TNT)
		{
			strGoal = "TNT Block";
		}
		else if (obj.collectObjectType.blockType == HexaObjectDefine.BlockType.UFO)
		{
			strGoal = "UFO Block";
		}
		
		// The obstacle type is checked after the block type, so a matching obstacle replaces any
		// block label already chosen.
		if (obj.collectObjectType.obstacleType == HexaObjectDefine.ObstacleType.WoodBlock)
		{
			strGoal = "WoodenBlocks";
		}
		else if (obj.collectObjectType.obstacleType == HexaObjectDefine.ObstacleType.JackInTheBox)
		{
			strGoal = "JackIntheBox";
		}
		else if (obj.collectObjectType.obstacleType == HexaObjectDefine.ObstacleType.TeddyBear)
		{
			strGoal = "Teddy dolls";
		}
		else if (obj.collectObjectType.obstacleType == HexaObjectDefine.ObstacleType.Shield)
		{
			strGoal = "Toy Shield";
		}
		
		return strGoal;
	}
	
	/// <summary>
	/// Before building the event, it records this start in LocalDataManager's per-level counters.
	/// Treasure levels use their own counter set and their own level number.
	/// </summary>
	public void SendAppEventLevelStart(List<CollectObject> CollectLists)
	{		
		Dictionary<string, object> eventParameters = new Dictionary<string, object>();
		
		//PREVIOUSLY_PLAYED_COUNT (int):NOT NULL, PREVIOUSLY_FAIL_COUNT (int):NOT NULL
		if(GameGlobalData.isTreauseLevel)
		{
			// The stored level is behind the one being played. If it matches the server's current
			// level (game_level_tbox), the player has reached a new frontier, so the counters
			// restart at zero. Otherwise the counts are unknown and -1 is sent.
			if(LocalDataManager.Instance.GetLocalNowLevelTrasure() < GameGlobalData.NowPlayTreasureLevel)
			{
				//이전에 플레이하지 않음
				if(NetworkManager.Instance.userInfo.game_level_tbox == GameGlobalData.NowPlayTreasureLevel)
				{
					// The stored level is moved first and both counters are reset.
					// PREVIOUSLY_PLAYED_COUNT is sent as 0, and only then is
					// SetLocalNowLevelPlayCountTrasure called for this start.
					LocalDataManager.Instance.SetLocalNowLevelTrasure(GameGlobalData.NowPlayTreasureLevel);
					LocalDataManager.Instance.InitLocalNowLevelPlayCountTrasure();
					LocalDataManager.Instance.InitLocalNowLevelFailCountTrasure();
					
					eventParameters["PREVIOUSLY_PLAYED_COUNT"] = 0;
					eventParameters["PREVIOUSLY_FAIL_COUNT"] = 0;
					
					LocalDataManager.Instance.SetLocalNowLevelPlayCountTrasure();
				}
				else
				{
					// This branch covers replaying a level below the stored frontier level; -1
					// marks that the counts are not tracked.
					eventParameters["PREVIOUSLY_PLAYED_COUNT"] = -1;
					eventParameters["PREVIOUSLY_FAIL_COUNT"] = -1;
				}
			}
			else if(LocalDataManager.Instance.GetLocalNowLevelTrasure() == GameGlobalData.NowPlayTreasureLevel)
			{
				//이전에 플레이한 적이 있음
				eventParameters["PREVIOUSLY_PLAYED_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelPlayCountTrasure();
				// The counts are read before the play counter is updated. For example, a stored
				// play count of 3 is reported as 3 for this start.
				eventParameters["PREVIOUSLY_FAIL_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelFailCountTrasure();
				LocalDataManager.Instance.SetLocalNowLevelPlayCountTrasure();
			}
			else
			{
				eventParameters["PREVIOUSLY_PLAYED_COUNT"] = -1;
				eventParameters["PREVIOUSLY_FAIL_COUNT"] = -1;
			}
		}
		else
		{
			//IS_HARD_LEVEL (int) NOT NULL
			//1이면 Y
			//0이면 N
			eventParameters["IS_HARD_LEVEL"] = HardLevelManager.Instance.IsHardLevel(GameGlobalData.NowPlayLevel)? 1:0;
					
			// This mirrors the treasure branch, but uses NowPlayLevel, game_level and the
			// normal-level counters.
			if(LocalDataManager.Instance.GetLocalNowLevel() < GameGlobalData.NowPlayLevel)
			{
				//이전에 플레이하지 않음
				if(NetworkManager.Instance.userInfo.game_level == GameGlobalData.NowPlayLevel)
				{
					LocalDataManager.Instance.SetLocalNowLevel(GameGlobalData.NowPlayLevel);
					LocalDataManager.Instance.InitLocalNowLevelPlayCount();
					LocalDataManager.Instance.InitLocalNowLevelFailCount();
					
					eventParameters["PREVIOUSLY_PLAYED_COUNT"] = 0;
					eventParameters["PREVIOUSLY_FAIL_COUNT"] = 0;
					
					LocalDataManager.Instance.SetLocalNowLevelPlayCount();
				}
				else
				{
					eventParameters["PREVIOUSLY_PLAYED_COUNT"] = -1;
					eventParameters["PREVIOUSLY_FAIL_COUNT"] = -1;
				}
			}
			else if(LocalDataManager.Instance.GetLocalNowLevel() == GameGlobalData.NowPlayLevel)
			{
				//이전에 플레이한 적이 있음
				eventParameters["PREVIOUSLY_PLAYED_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelPlayCount();
				eventParameters["PREVIOUSLY_FAIL_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelFailCount();
				LocalDataManager.Instance.SetLocalNowLevelPlayCount();
			}
			else
			{
				eventParameters["PREVIOUSLY_PLAYED_COUNT"] = -1;
				eventParameters["PREVIOUSLY_FAIL_COUNT"] = -1;
			}
		}
		
		//Social fb 파라미터 설정
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.LEVEL_PLAY_TYPE, true);
		// The SetParam calls add shared keys to the same dictionary. Later indexer assignments in
		// this method, such as IS_PARTY_TIME, replace whatever SetParam wrote under the same key.
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.LEVEL_NUMBER, true);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.STAGE_NUMBER, true);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.PLAYER_LOGGED_IN_AS, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.PLAYER_VIP_TIER, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.IS_CHAMP_LEAGUE_PLAYER, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.IS_PARTY_TIME, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.IS_HARD_LEVEL, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.PLAYER_WHICH_LEAGUE, false);

		if(Version_TP.Instance.Device_Text == "android")
		{
			eventParameters["PLATFORM"] = "Mobile Android";
		}
		else
		{
			eventParameters["PLATFORM"] = "Mobile Amazon";
		}
		
		//타일이냐 컬렉트냐에 따라서 형식을 달리함
		if ( GameGlobalData.GAME_MODE == GameGlobalData.GAME_TILE )
		{
			eventParameters["LEVEL_GAME_MODE"] = "Tile Mode";
			
			// 가장 많은 개수 타일 반환
			int numLargestCollect = 0;
			// The goal stays "N/A" when the list is null, empty, or has no count above 0.
			string strGoal = "N/A";
			//가장 많은 CollectList를 구함
			if(CollectLists != null)
			{
				int tempCollectCnt = 0;
				for(int index = 0; index < CollectLists.Count; index++)
				{
					// Strict greater-than keeps the first of equal counts. For counts [5, 9, 9],
					// the goal comes from the second entry.
					if(CollectLists[index].collectCount > tempCollectCnt)
					{
						strGoal = GetStringGoal(CollectLists[index] ); 
						numLargestCollect = CollectLists[index].collectCount;
						tempCollectCnt = CollectLists[index].collectCount;
					}
				}
			}
			
			eventParameters["LEVEL_GAME_GOAL"] = strGoal;
		}
		else if ( GameGlobalData.GAME_MODE == GameGlobalData.GAME_COLLECT )
		{
			eventParameters["LEVEL_GAME_MODE"] = "Collect Mode";

			string strGoal = "N/A";
			//가장 많은 CollectList를 구함
			if(CollectLists != null)
			{
				int tempCollectCnt = 0;
				for(int index = 0; index < CollectLists.Count; index++)
				{
					if(CollectLists[index].collectCount > tempCollectCnt)
					{
						strGoal = GetStringGoal(CollectLists[index]);
						tempCollectCnt = CollectLists[index].collectCount;
					}
				}
			}
			
			eventParameters["LEVEL_GAME_GOAL"] = strGoal;
		}
		
		
		eventParameters["PREVIOUSLY_RECORD_NUMBER_OF_TROPHY"] = NetworkManager.Instance.userInfo.star_point;
		
		//PLAYER_LIFE_REMAINS
		eventParameters["PLAYER_LIFE_REMAINS"] = LifeManager.Instance.isFreeLife == 1? 100 : LifeManager.Instance.life;
		
		//최초 app 실행 후부터 지난 일 수
		eventParameters["PLAYER_DAYS_SINCE_INSTALL"] = NetworkManager.Instance.userInfo.reg_since_ago;
		
		//CA uid
		eventParameters["PLAYER_UID"] = LocalDataManager.Instance.GetCAUID();
		
		//Monday 같이 요일 보냄
		eventParameters["TIME_STAMP_DAY"] = DateTime.Now.DayOfWeek.ToString();
		
		//ex) 20160203 13:50:52 같이 보냄
		eventParameters["TIME_STAMP_TIME_IN_A_DAY"] = GameUtils.GetAppEventNowLocalTime();
		
		//PLAYER_COIN_BALANCE_BEFORE_EVENT (int):NOT NULL
		eventParameters["PLAYER_COIN_BALANCE_BEFORE_EVENT"] = NetworkManager.Instance.userInfo.coin;
		
		// IS_PARTY_TIME (int) NOT NULL
		eventParameters["IS_PARTY_TIME"] = GameGlobalData.oneClearInfo.step.Value;
		

		// The last assignment wins, so IS_PARTY_TIME is sent as oneClearInfo.step.Value.
		// PLAYER_LIFE_REMAINS is the int 100 when isFreeLife is 1, and the current life otherwise.
		SendAppEvent("LEVEL_STARTED_M_1", null, eventParameters);
	}
	
	/// <summary>
	/// Reads, but does not update, the per-level counters that level start and level fail maintain.
	/// It resets continueFailCount and startBoosterCount, and sends the summed item-history price
	/// as the event value.
	/// </summary>
	public void SendAppEventLevelClear(List<CollectObject> CollectLists, int leftMove, int score, int starPoint)
	{
		Dictionary<string, object> eventParameters = new Dictionary<string, object>();
		
		// On treasure levels IS_FIRST_CLEAR is always "YES". On normal levels it is "YES" only
		// when the cleared level equals the server's current game_level; otherwise the counts are
		// sent as -1.
		if(GameGlobalData.isTreauseLevel)
		{
			eventParameters["LEVEL_NUMBER"] = GameGlobalData.NowPlayTreasureLevel;
			eventParameters["LEVEL_PLAY_TYPE"] = "Treasure Level";
			
			eventParameters["IS_FIRST_CLEAR"] = "YES";
			eventParameters["PREVIOUSLY_PLAYER_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelPlayCountTrasure();
			eventParameters["PREVIOUSLY_FAIL_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelFailCountTrasure();
		}
		else
		{
			eventParameters["LEVEL_NUMBER"] = GameGlobalData.NowPlayLevel;
			if (GameGlobalData.isChallenge)
			{
				eventParameters["LEVEL_PLAY_TYPE"] = "Crystal Level";
			}
			else
			{
				eventParameters["LEVEL_PLAY_TYPE"] = "Normal";
			}
			
			if(NetworkManager.Instance.userInfo.game_level == GameGlobalData.NowPlayLevel)
			{
				eventParameters["IS_FIRST_CLEAR"] = "YES";
				eventParameters["PREVIOUSLY_PLAYER_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelPlayCount();
				eventParameters["PREVIOUSLY_FAIL_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelFailCount();
			}
			else
			{
				eventParameters["IS_FIRST_CLEAR"] = "NO";
				eventParameters["PREVIOUSLY_PLAYER_COUNT"] = -1;
				eventParameters["PREVIOUSLY_FAIL_COUNT"] = -1;
			}
		}
		
		eventParameters["PREVIOUSLY_RECORD_NUMBER_OF_TROPHY"] = NetworkManager.Instance.userInfo.star_point;
				
		//타일이냐 컬렉트냐에 따라서 형식을 달리함
		if ( GameGlobalData.GAME_MODE == GameGlobalData.GAME_TILE )
		{
			eventParameters["LEVEL_GAME_MODE"] = "Tile Mode";
			
			// 가장 많은 개수 타일 반환
			int numLargestCollect = 0;
			string strGoal = "N/A";
			//가장 많은 CollectList를 구함
			if(CollectLists != null)
			{
				int tempCollectCnt = 0;
				for(int index = 0; index < CollectLists.Count; index++)
				{
					if(CollectLists[index].collectCount > tempCollectCnt)
					{
						strGoal = GetStringGoal(CollectLists[index] );
						numLargestCollect = CollectLists[index].collectCount;
					}
					tempCollectCnt = CollectLists[index].collectCount;
				}
			}
		}
		else if ( GameGlobalData.GAME_MODE == GameGlobalData.GAME_COLLECT )
		{
			eventParameters["LEVEL_GAME_MODE"] = "Collect Mode";
			
			string strGoal = "N/A";
			//가장 많은 CollectList를 구함
			if(CollectLists != null)
			{
				int tempCollectCnt = 0;
				for(int index = 0; index < CollectLists.Count; index++)
				{
					if(CollectLists[index].collectCount > tempCollectCnt)
					{
						strGoal = GetStringGoal(CollectLists[index] );
						tempCollectCnt = CollectLists[index].collectCount;
					}
				}
			}
			
			eventParameters["LEVEL_GAME_GOAL"] = strGoal;
		}
		
		//게임 결과
		//GAME_RESULT_NUMBER_OF_TROPHY
		eventParameters["GAME_RESULT_NUMBER_OF_TROPHY"] = starPoint;
		
		//PLAYTIME_IN_SECONDS
		TimeSpan EventDifferTime = DateTime.Now - GameGlobalData.GameStartTime;
		// Playtime runs from GameGlobalData.GameStartTime and is rounded to the nearest 10
		// seconds, with 5 rounding up. For example, 43 becomes 40, 45 becomes 50, and 47 becomes
		// 50.
		int inSeconds = (int)EventDifferTime.TotalSeconds;
		int timeResult = 0;
		if (inSeconds % 10 > 4)
		{
			timeResult = (inSeconds / 10 + 1) * 10;
		}
		else
		{
			timeResult = (inSeconds / 10) * 10;
		}
		
		eventParameters["PLAYTIME_IN_SECONDS"] = timeResult;
		
		eventParameters["NUMBER_OF_MOVES_LEFT"] = leftMove;
		
		//NUMBER_OF_BOOSTER_USED (int):NOT NULL
		eventParameters["NUMBER_OF_BOOSTER_USED"] = GameGlobalData.startBoosterCount;
		
		//NUMBER_OF_MOVE_PACK_USED (int):NOT NULL
		eventParameters["NUMBER_OF_MOVE_PACK_USED"] = GameGlobalData.GetItemUseCount(ITEM_USE_HISTORY_TYPE.MOVE_PACK);
		
		//PLAYER_LIFE_REMAINS
		//Life에 따른 값 
		if(LifeManager.Instance.isFreeLife == 0)
		{
			eventParameters["PLAYER_LIFE_REMAINS"] = LifeManager.Instance.life;
		}
		else
		{
			eventParameters["PLAYER_LIFE_REMAINS"] = "100";
		}
		
		//CA uid
		eventParameters["PLAYER_UID"] = LocalDataManager.Instance.GetCAUID();
		
		//Monday 같이 요일 보냄
		eventParameters["TIME_STAMP_DAY"] = DateTime.Now.DayOfWeek.ToString();
		
		//ex) 20160203 13:50:52 같이 보냄
		eventParameters["TIME_STAMP_TIME_IN_A_DAY"] = GameUtils.GetAppEventNowLocalTime();

		// A clear ends any run of consecutive failures, so the next SendAppEventLevelFail reports
		// CONTINUES_FAILED starting from 0.
		continueFailCount = 0;
		
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.LEVEL_NUMBER, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.LEVEL_PLAY_TYPE, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.IS_PARTY_TIME, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.STAGE_NUMBER, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.NUMBER_OF_SHUFFLES, false);

		// CalcItemHistoryPrice supplies the value passed to SendAppEvent for this event.
		float totalHistoryPrice = GameGlobalData.CalcItemHistoryPrice(); 

		SendAppEvent("LEVEL_CLEARED_M_1", totalHistoryPrice, eventParameters);

		// This reset comes after NUMBER_OF_BOOSTER_USED was copied into the dictionary, so the
		// event keeps the used count while the next level starts from 0.
		GameGlobalData.startBoosterCount = 0;
	}
	
	/// <summary>
	/// Sends a fixed event about a level cleared with the move pack, together with the buying
	/// history that LocalDataManager stores per level. The treasure flag picks which level number
	/// and history are used.
	/// </summary>
	public void SendAppEventLevelClearedUsingMove()
	{		
		Dictionary<string, object> eventParameters = new Dictionary<string, object>();	
		
		if(GameGlobalData.isTreauseLevel)
		{
			eventParameters["STAGE_NUMBER"] = 1;
			eventParameters["LEVEL_NUMBER"] = GameGlobalData.NowPlayTreasureLevel;
			eventParameters["IS_HARD_LEVEL"] = 0;
			
			eventParameters["BUY_NUMBER"] = LocalDataManager.Instance.GetBuyingMove5History(GameGlobalData.NowPlayTreasureLevel, true);
		}
		else
		{
			// Levels are grouped into stages of 15. Levels 1 to 15 give stage 1, level 16 gives
			// stage 2, and level 30 gives stage 2.
			eventParameters["STAGE_NUMBER"] = ((GameGlobalData.NowPlayLevel-1)/15)+1;
			eventParameters["LEVEL_NUMBER"] = GameGlobalData.NowPlayLevel;
			eventParameters["IS_HARD_LEVEL"] = HardLevelManager.Instance.IsHardLevel(GameGlobalData.NowPlayLevel) ? 1 : 0;
			
			eventParameters["BUY_NUMBER"] = LocalDataManager.Instance.GetBuyingMove5History(GameGlobalData.NowPlayLevel, false);
		}
		
		eventParameters["IS_TREASURE"] = GameGlobalData.isTreauseLevel? 1:0;
		
		//CA uid
		eventParameters["PLAYER_UID"] = LocalDataManager.Instance.GetCAUID();
		
		//Monday 같이 요일 보냄
		eventParameters["TIME_STAMP_DAY"] = DateTime.Now.DayOfWeek.ToString();
		
		//ex) 20160203 13:50:52 같이 보냄
		eventParameters["TIME_STAMP_TIME_IN_A_DAY"] = GameUtils.GetAppEventNowLocalTime();

		eventParameters["IS_PARTY_TIME"] = GameGlobalData.oneClearInfo.step.Value;
		
		SendAppEvent("LEVEL_CLEARED_USINGMOVE5_M", 0, eventParameters);
	}

	/// <summary>
	/// Returns the first item with the highest collectCount, or null for an empty list. The caller
	/// must ensure the list is not null.
	/// </summary>
	private CollectObject GetLargestCollectItem(List<CollectObject> _collectList)
	{
		// Starting at -1 lets an item with count 0 be chosen. The start and clear loops start at 0
		// instead, and so keep "N/A" in that case.
		short maxItemCount = -1;
		CollectObject largestItem = null;

		foreach(CollectObject item in _collectList)
		{
			if(item.collectCount > maxItemCount)
			{
				maxItemCount = item.collectCount;
				largestItem = item;
			}
		}
		return largestItem;
	}

	//point : 3 LEVEL_FAILED_M_1
	public void SendAppEventLevelFail(List<CollectObject> CollectLists, int leftMove, int score, int quitIdx)
	{
		// Updates the fail counters and continueFailCount, then reports the goal, score, playtime
		// and item use for a failed or quit level.
		Dictionary<string, object> eventParameters = new Dictionary<string, object>();
		
		//Social fb 파라미터 설정
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.STAGE_NUMBER, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.LEVEL_NUMBER, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.LEVEL_PLAY_TYPE, false);
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.IS_PARTY_TIME, false);
		
		// Treasure fails always count as before-clear. The stored fail count is reported, then
		// SetLocalNowLevelFailCountTrasure is called.
		if(GameGlobalData.isTreauseLevel)
		{
			eventParameters["PREVIOUSLY_FAIL_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelFailCountTrasure();
			eventParameters["IS_BEFORE_CLEAR"] = "NO";
			
			LocalDataManager.Instance.SetLocalNowLevelFailCountTrasure();
		}
		else
		{
			// Only a fail on the server's current level is counted. A fail on a level already
			// passed sends -1 and resets the consecutive-fail run.
			if(NetworkManager.Instance.userInfo.game_level == GameGlobalData.NowPlayLevel)
			{
				eventParameters["PREVIOUSLY_FAIL_COUNT"] = LocalDataManager.Instance.GetLocalNowLevelFailCount();
				eventParameters["IS_BEFORE_CLEAR"] = "NO";
				
				LocalDataManager.Instance.SetLocalNowLevelFailCount();
			}
			else
			{
				continueFailCount = 0;
				eventParameters["PREVIOUSLY_FAIL_COUNT"] = -1;
				eventParameters["IS_BEFORE_CLEAR"] = "YES";
			}
		}
		
		//FRD
		if(quitIdx == 1 || quitIdx == 2)
		{
			// quitIdx 1 or 2 reports the current run and then increments it. For example, three
			// such fails in a row report 0, 1 and 2. Any quitIdx other than 1, 2 or 3 leaves both
			// quit keys out.
			eventParameters["DID_PLAYER_QUIT"] = "NO";
			eventParameters["CONTINUES_FAILED"] = continueFailCount;
			
			continueFailCount++;
		}
		
		//RQT
		else if(quitIdx == 3)
		{
			// A quit (quitIdx 3) resets the run and so always reports 0. GameGlobalData.QuitIdx
			// chooses between "YES" and "YES-Retry".
			continueFailCount = 0;
			
			if (GameGlobalData.QuitIdx == 1)
				eventParameters["DID_PLAYER_QUIT"] = "YES";
			else
				eventParameters["DID_PLAYER_QUIT"] = "YES-Retry";

			eventParameters["CONTINUES_FAILED"] = continueFailCount;
			
		}
		
		// Level game goal
		float progressPer = 0.0f;
		string strGoal = "N/A";
		CollectObject largestItem = null;
		//가장 많은 CollectList를 구함
		if(CollectLists != null)
		{
			// The goal label comes from the first item with the highest count, even a zero count,
			// because GetLargestCollectItem starts below zero.
			largestItem = GetLargestCollectItem(CollectLists);
			if(largestItem != null)
			{
				strGoal = GetStringGoal(largestItem);
			}
		}
		
		if ( GameGlobalData.GAME_MODE == GameGlobalData.GAME_TILE )
		{
			eventParameters["LEVEL_GAME_MODE"] = "Tile Mode";
			
			int numLargestCollect = (largestItem == null ? 0 : largestItem.collectCount);
			
			eventParameters["LEVEL_GAME_GOAL"] = strGoal;
		}
		else if ( GameGlobalData.GAME_MODE == GameGlobalData.GAME_COLLECT )
		{
			eventParameters["LEVEL_GAME_MODE"] = "Collect Mode";
			
			eventParameters["LEVEL_GAME_GOAL"] = strGoal;
		}
		
		// Game Result Score
		eventParameters["GAME_RESULT_SCORE"] = (score / 1000) * 1000;
		
		//PLAYTIME_IN_SECONDS
		TimeSpan EventDifferTime = DateTime.Now - GameGlobalData.GameStartTime;
		// The score was floored to whole thousands, so 12345 becomes 12000. Playtime is then
		// rounded to the nearest 10 seconds, the same as in SendAppEventLevelClear, so 44 becomes
		// 40.
		int inSeconds = (int)EventDifferTime.TotalSeconds;
		int timeResult = 0;
		if (inSeconds % 10 > 4)
		{
			timeResult = (inSeconds / 10 + 1) * 10;
		}
		else
		{
			timeResult = (inSeconds / 10) * 10;
		}
		
		eventParameters["PLAYTIME_IN_SECONDS"] = timeResult;
		
		//NUMBER_OF_MOVES_LEFT
		eventParameters["NUMBER_OF_MOVES_LEFT"] = leftMove;
		
		//NUMBER_OF_START_ITEMS_USED
		eventParameters["NUMBER_OF_START_ITEMS_USED"] = GameGlobalData.startItemUseCount;
		
		//NUMBER_OF_INGAME_ITEMS_USED
		int ingameItemsUsed = GameGlobalData.move5ItemCount 
			+ Singleton<GameManager>.Instance.item1Cnt
			+ Singleton<GameManager>.Instance.item2Cnt
			+ Singleton<GameManager>.Instance.item3Cnt
			+ Singleton<GameManager>.Instance.item4Cnt
			+ Singleton<GameManager>.Instance.item5Cnt;
		// The in-game item total is move5ItemCount plus the five GameManager item counters.
		eventParameters["NUMBER_OF_INGAME_ITEMS_USED"] = ingameItemsUsed;
		
		//PLAYER_LIFE_REMAINS
		//Life에 따른 값 
		if(LifeManager.Instance.isFreeLife == 0)
		{
			eventParameters["PLAYER_LIFE_REMAINS"] = LifeManager.Instance.life;
		}
		else
		{
			eventParameters["PLAYER_LIFE_REMAINS"] = "100";
		}
		
		//CA uid
		eventParameters["PLAYER_UID"] = LocalDataManager.Instance.GetCAUID();
		
		//해당 레벨이 HARD LEVEL 인지
		eventParameters["IS_HARD_LEVEL"] = HardLevelManager.Instance.IsHardLevel(GameGlobalData.NowPlayLevel) ? 1 : 0;

		// IS_HARD_LEVEL was taken from NowPlayLevel in both branches, including on treasure
		// levels.
		AppEventParam.AppEventParameters.SetParam(eventParameters, AppEventParam.ParamType.NUMBER_OF_SHUFFLES, false);

		// The failure event is sent with value 0.
		SendAppEvent("LEVEL_FAILED_M_1", 0, eventParameters);
	}
}
