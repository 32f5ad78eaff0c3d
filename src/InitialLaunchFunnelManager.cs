/*
 * Each funnel event carries the step name, the pending parameter and two timings: seconds since
 * Initialize and seconds since the last sent step. Without Initialize, both timings count from app
 * start.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 설치 후 첫 세션의 진행 단계(퍼널)를 앱 이벤트로 보낸다. SetParameter 값은 다음 단계 하나에 붙는다.
/// </summary>
public static class InitialLaunchFunnelManager
{
	public static bool isFirstLobby = false;

	private static string parameter = "N/A";
	private static float startTime;
	private static float lastStepTime;

	public static void Initialize()
	{
		startTime = Time.realtimeSinceStartup;
		lastStepTime = startTime;
		parameter = "N/A";
		isFirstLobby = false;
	}

	public static void SetParameter(string value)
	{
		parameter = value;
	}

	public static void SendAppEvent(string step)
	{
		// When this flag is off, the call returns early, so the pending parameter and the
		// last-step time carry over to the next call.
		if (!Singleton<FacebookManager>.Instance.isFirstAppEvent)
			return;

		float now = Time.realtimeSinceStartup;
		Dictionary<string, object> param = new Dictionary<string, object>();
		param["STEP"] = step;
		param["PARAMETER"] = parameter;
		// The cast truncates, so 12.8 s is sent as 12; the event's value argument keeps the
		// unrounded float.
		param["TIME_ELAPSED_SINCE_LAUNCH_IN_SECONDS"] = (int)(now - startTime);
		param["TIME_ELAPSED_SINCE_LAST_STEP_IN_SECONDS"] = (int)(now - lastStepTime);
		param["PLAYER_LOGGED_IN_AS"] = Singleton<FacebookManager>.Instance.isFBLogin ? "Facebook" : "Guest";
		lastStepTime = now;
		parameter = "N/A";
		Singleton<FacebookManager>.Instance.SendAppEvent("INITIAL_LAUNCH_FUNNEL_M", now - startTime, param);
	}
}
