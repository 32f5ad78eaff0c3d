/*
 * Builds JSON server commands, each with "cmd", "id" and "params" fields, and sends them in one of
 * two ways: through a new ServerProxy to serverURL, or through RequestSend as a "commands" form
 * field. Batched requests put several commands in a JSON list and read the reply list back by
 * position, where the entry at index 1 carries the user info passed to SetUserInfo. The ad-reward
 * calls lower a local availability counter before sending and show a loading animation that their
 * success or failure callback hides again. The partial also keeps tutorial flags in dicFlag, looks
 * up the country code through an IP lookup URL, sets level-clear flags and local rank and star
 * counts, and writes user info to PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Xml.Schema;
using System.Threading;
using BestHTTP;
using Dorteria.GDPR;
using UniRx;
using JsonFx.Json;

public partial class NetworkManager : Singleton<NetworkManager>
{
	/// <summary>
	/// Sends an already built command list and walks the reply by position. An entry counts as a
	/// result only if it has a "result" key and its "id" equals its index. Entry 1 passing that
	/// test goes to SetUserInfo. Entry 0 goes to DataParseForUnity_treasureCheck only when it does
	/// not pass the test, that is, when it has no "result" key or its id is not 0.
	/// </summary>
	void CallforTreasureCheckByBestHTTP(string message)
	{
		ServerProxy tempServerProxy = new ServerProxy();
		tempServerProxy.SendMessage(
			serverURL,
			message,
			Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response, cmd, retry) => {
				// The flag is cleared before any parsing, so it is reset on every response whether
				// or not the body parses. The error handler resets it as well.
				isCheckTreasureNetwork = false;

				JSONObject jsonRes = new JSONObject(response.DataAsText);

				if (jsonRes == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (jsonRes.list == null)
				{
					SendJsonListError(cmd, retry);
				}

				// After SendJsonError or SendJsonListError has been called, this guard keeps the
				// loop from reading a missing list.
				if (jsonRes != null && jsonRes.list != null)
				{
					for (int ii = 0; ii < jsonRes.list.Count; ii++)
					{
						// For example, a reply [{"id":0,...},{"id":1,"result":{...}}] sends entry
						// 1's result to SetUserInfo, and entry 0 falls into the else branch
						// because it has no "result" key.
						if (jsonRes.list[ii].keys.Contains("result") &&
							jsonRes.list[ii]["id"].i == ii )
						{
							if ( ii == 1)
							{
								SetUserInfo(jsonRes.list[ii]["result"]);
							}
						}
						else
						{
							if ( ii == 0 )
							{
								DataParseForUnity_treasureCheck(jsonRes.list[ii].ToString());

								// The treasure box UI is refreshed only when the lobby is the
								// current scene; in any other scene only the parsed data changes.
								if ( GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
								{
									Singleton<Lobby>.Instance.CheckTbox();
								}
							}
						}
					}
				}
			},
			(errorCode) => {
				Debug.Log("error");
				isCheckTreasureNetwork = false;
			},
			"check_treasure");
	}
	/// <summary>
	/// The base quit handling runs first, then the last session time is recorded. The null check
	/// skips the recording when no LocalDataManager instance exists.
	/// </summary>
	public override void OnApplicationQuit()
	{
		base.OnApplicationQuit();
		if (Singleton<LocalDataManager>.Instance != null)
		{
			Singleton<LocalDataManager>.Instance.SetLastSessionTime();
		}
	}

	public void WaitAndRetry(Action retry)
	{
		StartCoroutine(waitAndRetry(retry));
	}

	/// <summary>
	/// yield return null suspends the coroutine for one frame, so the retry runs on the next frame
	/// rather than inside the caller's stack.
	/// </summary>
	IEnumerator waitAndRetry(Action retry)
	{
		yield return null;
		retry();
	}
	
	/// <summary>
	/// Reads only the device's reachability state; it says nothing about whether serverURL actually
	/// answers.
	/// </summary>
	public static bool IsOffLine { get { return Application.internetReachability == NetworkReachability.NotReachable; } }

	#region Local data
	public bool IsEarnFreeLifeForFirstZeroLife()
	{
		// A value of 1 means the one-time free life has already been granted; any other value
		// counts as not yet granted.
		return Singleton<NetworkManager>.Instance.userInfo.life_once_received == 1;
	}

	/// <summary>
	/// The in-memory flag, the local store and the server request are set in that order, so
	/// IsEarnFreeLifeForFirstZeroLife returns true at once, before the server replies.
	/// </summary>
	public void SetEarnFreeLifeForFirstZeroLife()
	{
		Singleton<NetworkManager>.Instance.userInfo.life_once_received = 1;
		Singleton<LocalDataManager>.Instance.SetFirstZeroLifeEarned();
		Singleton<NetworkManager>.Instance.RequestSetEarnFreeLifeForFirstZeroLife();
	}

	public bool IsEarnFreeMoveForFirstFail()
	{
		return Singleton<NetworkManager>.Instance.userInfo.move_once_received == 1;
	}

	/// <summary>
	/// Same three-step order as the free-life setter; OnFinished is forwarded to the server
	/// request.
	/// </summary>
	public void SetEarnFreeMoveForFirstFail(Action OnFinished = null)
	{
		Singleton<NetworkManager>.Instance.userInfo.move_once_received = 1;
		Singleton<LocalDataManager>.Instance.SetFirstFreeMoveEarned();
		Singleton<NetworkManager>.Instance.RequestSetEarnFreeMoveForFirstFail(OnFinished);
	}

	public bool IsShowJoyceDailyMissionTutorial()
	{
		// A flag type missing from dicFlag leaves flag at 0, so an unset tutorial reads as not
		// shown.
		int flag = 0;
		GetTutorialFlag(GameConstant.FlagType.JOYCE_DAYLY_MISSION_TUTORIAL, out flag);
		return flag == 1;
	}

	public void SetShowJoyceDailyMissionTutorial()
	{
		Singleton<LocalDataManager>.Instance.SetDailyTutorial();
		// SendSetTutorialFlag also writes 1 into dicFlag before sending, so
		// IsShowJoyceDailyMissionTutorial turns true at once.
		SendSetTutorialFlag(GameConstant.FlagType.JOYCE_DAYLY_MISSION_TUTORIAL, 1);
	}
	#endregion

	public void GetCountryCode(Action<string> OnResult)
	{
		StartCoroutine(getCountryCode(OnResult));
	}

	/// <summary>
	/// Polls once per frame until the request is done. An error, an empty body, a parse exception
	/// or a null parse result each report string.Empty. Only a parsed object has its countryCode
	/// stored locally and passed on. The using block disposes the WWW object after OnResult has
	/// run.
	/// </summary>
	IEnumerator getCountryCode(Action<string> OnResult)
	{
		using (WWW www = new WWW(GameConstant.IP_API_URL))
		{
			do
			{
				yield return null;
			} while (!www.isDone);
			if (www.error != null)
			{
				OnResult(string.Empty);
				yield break;
			}
			if (string.IsNullOrEmpty(www.text))
			{
				OnResult(string.Empty);
				yield break;
			}
			LocationData data = null;

			try
			{
				data = JsonUtility.FromJson<LocationData>(www.text);
			}
			catch (Exception)
			{
				data = null;
			}

			if (data == null)
			{
				OnResult(string.Empty);
				yield break;
			}
			Singleton<LocalDataManager>.Instance.SetCountryCode(data.countryCode);
			OnResult(data.countryCode);
		}
	}

	#region SEND (CLIENT TO SERVER)
	/// <summary>
	/// Sends ca_uid without checking it for "none" or "off". OnFinished(true) fires on any
	/// response, whatever its body holds, and OnFinished(false) fires only through the error
	/// callback.
	/// </summary>
	public void SendSetCoppa(int year, int month, Action<bool> OnFinished)
	{
		JSONObject cmd = new JSONObject();
		cmd.AddField("cmd", "set_coppa");
		cmd.AddField("id", 0);

		JSONObject _params = new JSONObject();
		_params.AddField("ca_uid", Singleton<LocalDataManager>.Instance.GetCAUID());
		_params.AddField("year", year);
		_params.AddField("month", month);
		cmd.AddField("params", _params);

		ServerProxy tempServerProxy = new ServerProxy();
		tempServerProxy.SendMessage(
			serverURL,
			cmd.ToString(),
			Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response, cmd2, retry) => {
				if (OnFinished != null)
					OnFinished(true);
			},
			(errorCode) => {
				if (OnFinished != null)
					OnFinished(false);
			},
            string.Empty);
	}

	/// <summary>
	/// The life-ad counter drops before the request and stays dropped whatever the outcome. Device,
	/// version and CAUID fields are added only when the CAUID is neither "none" nor "off";
	/// otherwise params is sent as an empty object. Any response counts as success, and the loading
	/// animation is hidden after the caller's callback.
	/// </summary>
	public void WatchingAdForLife(Action OnSuccessed, Action OnFailed)
	{
		ad_life_available_cnt -= 1;
		ShowLoadingAnimation(true, true);
		JSONObject cmd1 = new JSONObject();
		cmd1.AddField("cmd", "life_view_ad");
		cmd1.AddField("id", 0);

		JSONObject sParams = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams);
		}
		cmd1.AddField("params", sParams);

		ServerProxy tempServerProxy2 = new ServerProxy();
		tempServerProxy2.SendMessage(
			serverURL,
			cmd1.ToString(),
			Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response, cmd, retry) => {
				if (OnSuccessed != null)
					OnSuccessed();
				ShowLoadingAnimation(false);
			},
			(errorCode) => {
				if (OnFailed != null)
					OnFailed();
				ShowLoadingAnimation(false);
			},
            string.Empty);
	}

	public void WatchingAdForBooster(int rewardID, Action OnSuccessed, Action OnFailed)
	{
		// Same flow as the life ad but with the booster counter. reward_id sits inside the CAUID
		// branch, so with a CAUID of "none" or "off" the request carries no reward_id.
		ad_booster_available_cnt -= 1;
		ShowLoadingAnimation(true, true);
		JSONObject cmd = new JSONObject();
		cmd.AddField("cmd", "game_fail_view_ad");
		cmd.AddField("id", 0);
		JSONObject sParams = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams);
			sParams.AddField("reward_id", rewardID);
		}
		cmd.AddField("params", sParams);

		ServerProxy tempServerProxy2 = new ServerProxy();
		tempServerProxy2.SendMessage(
			serverURL,
			cmd.ToString(),
			Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response, cmd2, retry) => {
				if (OnSuccessed != null)
					OnSuccessed();
				ShowLoadingAnimation(false);
			},
			(errorCode) => {
				if (OnFailed != null)
					OnFailed();
				ShowLoadingAnimation(false);
			},
            string.Empty);
	}

	// 구슬록 게임 실패 위치에서 획득 아군 구슬 광고보기 호출
	public void WatchingAdForBooster_Treasure(int rewardID, Action OnSuccessed, Action OnFailed)
	{
		// Same shape as WatchingAdForBooster, but it lowers the game-fail treasure box counter and
		// sends game_fail_tbox_view_ad. reward_id is again added only with a usable CAUID.
		ad_game_fail_tbox_available_cnt -= 1;
		ShowLoadingAnimation(true, true);
		JSONObject cmd = new JSONObject();
		cmd.AddField("cmd", "game_fail_tbox_view_ad");
		cmd.AddField("id", 0);
		JSONObject sParams = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams);
			sParams.AddField("reward_id", rewardID);
		}
		cmd.AddField("params", sParams);

		ServerProxy tempServerProxy2 = new ServerProxy();
		tempServerProxy2.SendMessage(
			serverURL,
			cmd.ToString(),
			Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response, cmd2, retry) => {
				if (OnSuccessed != null)
					OnSuccessed();
				ShowLoadingAnimation(false);
			},
			(errorCode) => {
				if (OnFailed != null)
					OnFailed();
				ShowLoadingAnimation(false);
			},
            string.Empty);
	}

	/// <summary>
	/// Fire and forget: both callbacks are empty, no counter changes and no loading animation is
	/// shown.
	/// </summary>
	public void WatchingInterstitialPlay()
	{
		JSONObject cmd = new JSONObject();
		cmd.AddField("cmd", "game_play_view_ad");
		cmd.AddField("id", 0);
		JSONObject sParams = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams);
		}
		cmd.AddField("params", sParams);

		ServerProxy tempServerProxy2 = new ServerProxy();
		tempServerProxy2.SendMessage(
			serverURL,
			cmd.ToString(),
			Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response, cmd2, retry) => { },
			(errorCode) => { },
            string.Empty);
	}

	/// <summary>
	/// Unlike the other ad reports, only ca_uid is added here, not the device and version fields.
	/// </summary>
	public void WatchingInterstitialQuit()
	{
		JSONObject cmd = new JSONObject();
		cmd.AddField("cmd", "game_quit_view_ad");
		cmd.AddField("id", 0);
		JSONObject sParams = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			sParams.AddField("ca_uid", Singleton<LocalDataManager>.Instance.GetCAUID());
		}
		cmd.AddField("params", sParams);

		ServerProxy tempServerProxy2 = new ServerProxy();
		tempServerProxy2.SendMessage(
			serverURL,
			cmd.ToString(),
			Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response, cmd2, retry) => { },
			(errorCode) => { },
            string.Empty);
	}

	/// <summary>
	/// Batches coin_view_ad as id 0 with user_info as id 1, so the refreshed user state, including
	/// coins, arrives in the same reply. The loading animation is hidden first. OnSuccessed runs
	/// after the parse loop even when the reply held no usable entries.
	/// </summary>
	public void WatchingAdForCOIN(Action OnSuccessed, Action OnFailed)
	{
		ad_coin_available_cnt -= 1;
		ShowLoadingAnimation(true, true);
		JSONObject cmd1 = new JSONObject();
		cmd1.AddField("cmd", "coin_view_ad");
		cmd1.AddField("id", 0);
		JSONObject sParams1 = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams1);
		}
		cmd1.AddField("params", sParams1);

		JSONObject cmd2 = new JSONObject();
		cmd2.AddField("cmd", "user_info");
		cmd2.AddField("id", 1);
		JSONObject sParams2 = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams2);
		}
		cmd2.AddField("params", sParams2);

		JSONObject flist = new JSONObject();

		flist.Add(cmd1);
		flist.Add(cmd2);

		ServerProxy tempServerProxy = new ServerProxy();
		tempServerProxy.SendMessage(
			serverURL,
			flist.ToString(),
		Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response2, cmd, retry) => {
				ShowLoadingAnimation(false);

				JSONObject jsonRes = new JSONObject(response2.DataAsText);

				if (jsonRes == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (jsonRes.list == null)
				{
					SendJsonListError(cmd, retry);
				}

				if (jsonRes != null && jsonRes.list != null)
				{
					for (int ii = 0; ii < jsonRes.list.Count; ii++)
					{
						if (jsonRes.list[ii].keys.Contains("result") &&
							jsonRes.list[ii]["id"].i == ii)
						{
							if ( ii == 1)
							{
								SetUserInfo(jsonRes.list[ii]["result"]);

								// The coin-earned app event is logged only when the user_info
								// entry passes the result and id check, with an amount of 1.
								Singleton<FacebookManager>.Instance.SendAppEventCoinEarned(1, "AD Watching Reward");
							}
						}
					}
				}

				if (OnSuccessed != null)
					OnSuccessed();
			},
			(errorCode) => {
				ShowLoadingAnimation(false);
				if (OnFailed != null)
					OnFailed();
			},
			 string.Empty);
	}

	/// <summary>
	/// Sends through RequestSend rather than ServerProxy. action_type, action_act and gid are added
	/// whatever the CAUID, while the device fields depend on it.
	/// </summary>
	public void Statistics_WatchingAD(GameConstant.ADType adType, GameConstant.ADActionType act, int level)
	{
		JSONObject cmd1 = new JSONObject();
		cmd1.AddField("cmd", "action_ad");
		cmd1.AddField("id", 0);
		JSONObject sParams1 = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams1);
		}
		sParams1.AddField("action_type", (int)adType);
		sParams1.AddField("action_act", (int)act);
		sParams1.AddField("gid", level);
		cmd1.AddField("params", sParams1);

		Dictionary<string, string> formData = new Dictionary<string, string>();
		formData.Add("commands", cmd1.ToString());
		RequestSend(formData);
	}

	/// <summary>
	/// Adds device, version and CAUID fields without the "none" or "off" check the other ad calls
	/// use. log_type is 0 for an ad start and 1 otherwise, and the level comes from
	/// userInfo.game_level at call time.
	/// </summary>
	public void SetAdLog(GameConstant.ADType adType, bool isAdStart, string log1, string log2, string log3)
	{
		JSONObject cmd1 = new JSONObject();
		cmd1.AddField("cmd", "set_ad_log");
		cmd1.AddField("id", 0);
		JSONObject sParams1 = new JSONObject();
		AddDeviceAndVersionAndCAUID(ref sParams1);

		sParams1.AddField("game_level", userInfo.game_level);
		sParams1.AddField("ad_type", (int)adType);
		sParams1.AddField("log_1", log1);
		sParams1.AddField("log_2", log2);
		sParams1.AddField("log_3", log3);
		sParams1.AddField("log_type", isAdStart ? 0 : 1);
		cmd1.AddField("params", sParams1);

		Dictionary<string, string> formData = new Dictionary<string, string>();
		formData.Add("commands", cmd1.ToString());
		RequestSend(formData);
	}

	/// <summary>
	/// Unlike the WatchingAd calls, no counter is lowered and no loading animation is shown.
	/// OnFinished reports only whether any response or an error came back.
	/// </summary>
	public void SendEarnIngameBoosterByAD(int rewardID, int flag, Action<bool> OnFinished)
	{
		JSONObject cmd = new JSONObject();
		cmd.AddField("cmd", "game_booster_view_ad");
		cmd.AddField("id", 0);
		JSONObject sParams = new JSONObject();
		sParams.AddField("ca_uid", Singleton<LocalDataManager>.Instance.GetCAUID());
		sParams.AddField("flag", flag);
		sParams.AddField("reward_id", rewardID);
		cmd.AddField("params", sParams);

		ServerProxy tempServerProxy = new ServerProxy();
		tempServerProxy.SendMessage(
			serverURL,
			cmd.ToString(),
            Singleton<NetworkManager>.Instance.retry,
			Singleton<NetworkManager>.Instance.connectionTimeout,
			Singleton<NetworkManager>.Instance.timeout,
			(response, cmd2, retry) => {
				if (OnFinished != null)
					OnFinished(true);
			},
			(errorCode) => {
				if (OnFinished != null)
					OnFinished(false);
			},
            string.Empty);
	}
	#endregion

	#region RECEIVE (SERVER TO CLIENT)
	/// <summary>
	/// Hides the loading animation and does nothing with errorCode.
	/// </summary>
	void OnFailed(int errorCode)
	{
		ShowLoadingAnimation(false);
	}
	#endregion

	/// <summary>
	/// Each subscription starts its own GET to URL_IP_API. Outcomes map as follows: a null parse
	/// result gives EMPTY_RESPONSE, a status other than "success" gives RESULT_FAILED, a parse
	/// exception gives JSON_PARSING_FAILED, and a network error gives ERROR followed by OnError.
	/// Only SUCCESS stores the code locally and sets the app event user property. Completion is
	/// forwarded from the inner request stream. The returned disposable is empty, so disposing the
	/// outer subscription leaves the inner request subscription running.
	/// </summary>
	public IObservable<NETWORK_ERROR_CODE> GetCountryCode()
	{
		Func<IObserver<NETWORK_ERROR_CODE>, IDisposable> func = observer => {
			WWWForm form = new WWWForm();
            form.AddField(string.Empty, string.Empty);

			ObservableWWW.GetWWW(URL_IP_API, null, null).Subscribe(resultMessage => {
				try
				{
					ipAPIData ipData = JsonReader.Deserialize<ipAPIData>(resultMessage.text);

					if (ipData == null)
					{
						observer.OnNext( NETWORK_ERROR_CODE.EMPTY_RESPONSE );
						return;
					}

					if (string.IsNullOrEmpty(ipData.status) || ipData.status != "success")
					{
						observer.OnNext( NETWORK_ERROR_CODE.RESULT_FAILED);
						return;
					}

					string countryCode = ipData.countryCode;
					Singleton<LocalDataManager>.Instance.SetCountryCode(countryCode);
					Singleton<AppEventManager>.Instance.SetUserCountryProperty(countryCode);
					observer.OnNext(NETWORK_ERROR_CODE.SUCCESS);
				}
				catch (System.Exception )
				{
					observer.OnNext( NETWORK_ERROR_CODE.JSON_PARSING_FAILED );
				}
			}, e => {
				observer.OnNext( NETWORK_ERROR_CODE.ERROR );
				observer.OnError(e);
			}, () => {
				observer.OnCompleted();
			});

			return Disposable.Create(() =>  {
			});
		};

		return Observable.Create<NETWORK_ERROR_CODE>(func);
	}

	void GetCountryCodeBackGround()
	{
		// Waits ad_interstitial_country_sec seconds, then asks again, and schedules another wait
		// after any non-SUCCESS code. On a network failure the observable emits ERROR through
		// OnNext before OnError, so a retry is already scheduled when the error handler logs.
		Observable.Timer(TimeSpan.FromSeconds(GameGlobalData.ad_interstitial_country_sec)).Subscribe(val => {
			GetCountryCode().Subscribe((resultCode) => {
				if (resultCode != NETWORK_ERROR_CODE.SUCCESS)
				{
					GetCountryCodeBackGround();
				}
			}, (e) => {
				Debug.LogError(string.Format("[TP_NET] GetCountryCode Error: {0} {1} {2}", e.Message, e.Source, e.StackTrace));
			});
		});
	}
	/// <summary>
	/// With tBoxlevelInfoList.Count 10: level 9 with game_level_tbox 9 sets isClearLevelTbox. Level
	/// 10 skips the first branch, because 10 &gt; 10 is false, and sets only
	/// isLastStageLevelTboxClear. isClearLevelTbox is never reset here, only set.
	/// </summary>
	public void RefreshRankDataTbox(int level, int score, int starPoint)
	{
		GameGlobalData.isLastStageLevelTboxClear = false;

		if ( tBoxlevelInfoList.Count > level && userInfo.game_level_tbox <= level )
		{
			GameGlobalData.isClearLevelTbox = true;
		}
		else
		{
			if ( level == tBoxlevelInfoList.Count )
			{
				// 라스트 범위..
				GameGlobalData.isLastStageLevelTboxClear	= true;
			}
		}
	}

	public void RefreshRankData(int level, int score, int starPoint)
	{
		// Local ranking entries are zero-based, so level 1 maps to index 0.
		GameRank_Json localGameRank = GameDataManager.LevelRanking.CheckAndAddRankData(level - 1, score, starPoint);
		GameGlobalData.isLastStageLevelClear = false;
		// This block treats the clear as progress only when the level exists and the user's
		// game_level has not passed it. Replaying an earlier level skips it and touches only the
		// best score and star checks below.
		if (level <= levelInfoList.Count && userInfo.game_level <= level)
		{
			if (level == levelInfoList.Count)
			{
				Debug.LogWarning("Last Stage level clear");
				GameGlobalData.isLastStageLevelClear = true;
			}
			GameGlobalData.isClearLevel = true;
			if (level == 1)
			{
				Singleton<FacebookManager>.Instance.AppsFlyerRetentionEvent("ca_level_achieved_1");
			}
			else if (level == 5)
			{
				Singleton<FacebookManager>.Instance.AppsFlyerRetentionEvent("ca_level_achieved_5");
			}
			else if (level % 15 == 0)
			{
				int stage = level / 15;
				Singleton<FacebookManager>.Instance.AppsFlyerRetentionEvent("ca_stage_complete_" + stage.ToString());
			}
			// Level 45 for a paying user also passes the multiple-of-15 branch, so it sends both
			// ca_stage_complete_3 and the payer event.
			if (level == 45 && Singleton<NetworkManager>.Instance.userInfo.pay_count > 0)
			{
				Singleton<FacebookManager>.Instance.AppsFlyerRetentionEvent("ca_stage_complete_3_payer");
			}

			// Star point 3 counts as gold and 4 as crystal. A progress clear that also raises the
			// stored star_point below passes both blocks, and so increments these counters once in
			// each.
			if (starPoint == 3)
			{
				Singleton<NetworkManager>.Instance.userInfo.gold_star_point += 1;
			}
			if (starPoint == 4)
			{
				Singleton<NetworkManager>.Instance.userInfo.crystal_star_point += 1;
			}
			if (Singleton<FacebookManager>.Instance.isFBLogin && Singleton<NetworkManager>.Instance.friendsList != null)
			{
				if (level == 1)
				{
					// On level 1 the user's own info object is added to friendsList, so the
					// lookups below can find the user by fb_uid.
					Singleton<NetworkManager>.Instance.friendsList.Add(Singleton<NetworkManager>.Instance.userInfo);
				}
				if (Singleton<NetworkManager>.Instance.userInfo.fb_uid != null)
				{
					if (Singleton<NetworkManager>.Instance.friendsList.Find(Item => Item.fb_uid == Singleton<NetworkManager>.Instance.userInfo.fb_uid) != null)
					{
						Singleton<NetworkManager>.Instance.friendsList.Find(Item => Item.fb_uid == Singleton<NetworkManager>.Instance.userInfo.fb_uid).game_level = level;
						Singleton<NetworkManager>.Instance.friendsList.Find(Item => Item.fb_uid == Singleton<NetworkManager>.Instance.userInfo.fb_uid).star_point += starPoint;
						if (starPoint == 3)
						{
							Singleton<NetworkManager>.Instance.friendsList.Find(Item => Item.fb_uid == Singleton<NetworkManager>.Instance.userInfo.fb_uid).gold_star_point += 1;
						}
						if (starPoint == 4)
						{
							Singleton<NetworkManager>.Instance.friendsList.Find(Item => Item.fb_uid == Singleton<NetworkManager>.Instance.userInfo.fb_uid).crystal_star_point += 1;
						}
					}
				}
			}
		}
		// best_score is stored as a string and parsed on each call; a non-numeric value makes
		// int.Parse throw a FormatException.
		if (int.Parse(localGameRank.best_score) < score)
		{
			localGameRank.best_score = score.ToString();
		}
		// star_point only ever rises. A lower or equal result leaves it and the star counters
		// unchanged.
		if (localGameRank.star_point < starPoint)
		{
			localGameRank.star_point = starPoint;
			if (starPoint == 3)
			{
				Singleton<NetworkManager>.Instance.userInfo.gold_star_point += 1;
			}
			if (starPoint == 4)
			{
				Singleton<NetworkManager>.Instance.userInfo.crystal_star_point += 1;
			}
			if (Singleton<FacebookManager>.Instance.isFBLogin && starPoint >= 3 && Singleton<NetworkManager>.Instance.friendsList != null && Singleton<NetworkManager>.Instance.friendsList.Find(Item => Item.fb_uid == Singleton<NetworkManager>.Instance.userInfo.fb_uid) != null)
			{
				if (starPoint == 3)
				{
					Singleton<NetworkManager>.Instance.friendsList.Find(Item => Item.fb_uid == Singleton<NetworkManager>.Instance.userInfo.fb_uid).gold_star_point += 1;
				}
				if (starPoint == 4)
				{
					Singleton<NetworkManager>.Instance.friendsList.Find(Item => Item.fb_uid == Singleton<NetworkManager>.Instance.userInfo.fb_uid).crystal_star_point += 1;
				}
			}
		}
	}

	#region save/load data
	public void SaveGameInitData()
	{
	}

	/// <summary>
	/// Only identity, level, coin and name fields are stored, as a JSON object under the "userInfo"
	/// PlayerPrefs key, which LoadUserInfo reads back through ParseUserInfo.
	/// </summary>
	public void SaveUserInfo()
	{
		JSONObject jsonObject = new JSONObject();
		jsonObject.AddField("ca_uid", userInfo.ca_uid);
		jsonObject.AddField("fb_uid", userInfo.fb_uid);
		jsonObject.AddField("game_level", userInfo.game_level);
		jsonObject.AddField("coin", userInfo.coin);
		jsonObject.AddField("name", userInfo.name);
		jsonObject.AddField("fname", userInfo.fname);
		jsonObject.AddField("fb_imgsrc", userInfo.fb_imgsrc);

		// Save the data in the app file
		PlayerPrefs.SetString("userInfo", jsonObject.ToString());
	}

	public void SaveOptionList()
	{
	}

	public void SaveMyItemList()
	{
		// Stores the item list as a JSON array of {iid, item_cnt} objects, in list order, under
		// the "myItemList" key.
		JSONObject jsonObject = new JSONObject();
		for (int ii = 0; ii < userInfo.myItemList.Count; ii++)
		{
			JSONObject jsonObject2 = new JSONObject();
			jsonObject2.AddField("iid", userInfo.myItemList[ii].iid);
			jsonObject2.AddField("item_cnt", userInfo.myItemList[ii].item_cnt);
			jsonObject.Add(jsonObject2);
		}
		PlayerPrefs.SetString("myItemList", jsonObject.ToString());
	}

	public void LoadUserInfo()
	{
		string userInfoStr = PlayerPrefs.GetString("userInfo");
		Debug.Log("userInfoStr is " + userInfoStr);
		JSONObject jsonStr = new JSONObject(userInfoStr);
		if (jsonStr != null)
		{
			ParseUserInfo(jsonStr);
		}

		// These values are logged after ParseUserInfo has run, so they reflect the loaded data.
		Debug.Log("pay_count is " + pay_count);
		Debug.Log("pay_price is " + pay_price);
		Debug.Log("is_new_player is " + is_new_player);
		Debug.Log("days_last_install is " + days_last_install);
	}

	public void LoadOptionList()
	{
	}

	public void LoadMyItemList()
	{
	}
	#endregion

	/// <summary>
	/// dicFlag is updated before the request is sent, so GetTutorialFlag sees the new value without
	/// waiting for the server. onRequestFinished is handed to RequestSend unchanged.
	/// </summary>
	public void SendSetTutorialFlag(GameConstant.FlagType type, int flag, OnRequestFinishedDelegate onRequestFinished = null)
	{
		JSONObject cmd = new JSONObject();
		cmd.AddField("cmd", "set_tutorial");
		cmd.AddField("id", 0);
		JSONObject sParams = new JSONObject();
		sParams.AddField("ca_uid", Singleton<LocalDataManager>.Instance.GetCAUID());
		sParams.AddField("type", (int)type);
		sParams.AddField("flag", flag);
		SetTutorialFlag(type, flag);
		cmd.AddField("params", sParams);

		Dictionary<string, string> formData = new Dictionary<string, string>();
		formData.Add("commands", cmd.ToString());
		RequestSend(formData, onRequestFinished);
	}

	/// <summary>
	/// Returns whether the type has been stored, and gives 0 when it has not, so callers can treat
	/// a missing flag as 0.
	/// </summary>
	public bool GetTutorialFlag(GameConstant.FlagType type, out int flag)
	{
		if (dicFlag.ContainsKey(type))
		{
			flag = dicFlag[type];
			return true;
		}
		else
		{
			flag = 0;
			return false;
		}
	}

	/// <summary>
	/// Adds the type or overwrites it, so repeated calls keep one entry for each flag type.
	/// </summary>
	public void SetTutorialFlag(GameConstant.FlagType type, int flag)
	{
		if (dicFlag.ContainsKey(type))
		{
			dicFlag[type] = flag;
		}
		else
		{
			dicFlag.Add(type, flag);
		}
	}
	
	public void GetGachaStatus()
	{
		JSONObject cmd1 = new JSONObject();
		cmd1.AddField("cmd", "get_gacha_info");
		cmd1.AddField("id", 0);
		JSONObject sParams1 = new JSONObject();
		// Without a usable CAUID the gacha network step is marked complete and no request is sent,
		// so the batch below is built only with a valid CAUID.
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams1);
		}
		else
		{
			GameGlobalData.isCompleteGachaNetwork = true;
			return;
		}
		cmd1.AddField("params", sParams1);

		JSONObject cmd2 = new JSONObject();
		cmd2.AddField("cmd", "get_spec_gacha");
		cmd2.AddField("id", 1);

		JSONObject sParams2 = new JSONObject();
		if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref sParams2);
		}
		else
		{
			GameGlobalData.isCompleteGachaNetwork = true;
		}
		cmd2.AddField("params", sParams2);

		// The two gacha commands go out as one list with ids 0 and 1, and
		// CallforGetGachaByBestHTTP handles the reply.
		JSONObject flist = new JSONObject();
		flist.Add(cmd1);
		flist.Add(cmd2);

		CallforGetGachaByBestHTTP(flist.ToString());
	}

}
