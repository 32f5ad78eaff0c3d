/*
 * Times app start-up for analytics: Initialize marks the launch, SetEnterBy records how the lobby
 * was reached, and each SendAppEvent reports its step with seconds since launch and since the
 * previous step as a Facebook app event.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 시작부터 로비 진입까지 단계별 소요 시간을 앱 이벤트로 보낸다.
/// </summary>
public static class PerformanceChecker
{
	public enum LobbyEnterBy
	{
		NONE,
		PREVIOUS_HISTORY,
		LOGIN_BUTTON,
		GUEST_BUTTON,
	}

	private static float startTime;
	private static float lastStepTime;
	private static LobbyEnterBy enterBy = LobbyEnterBy.NONE;

	public static void Initialize()
	{
		startTime = Time.realtimeSinceStartup;
		lastStepTime = startTime;
		enterBy = LobbyEnterBy.NONE;
	}

	public static void SetEnterBy(LobbyEnterBy by)
	{
		enterBy = by;
	}

	public static void SendAppEvent(string step)
	{
		float now = Time.realtimeSinceStartup;
		Dictionary<string, object> param = new Dictionary<string, object>();
		param["STEP"] = step;
		param["ENTER_BY"] = enterBy.ToString();
		param["TIME_ELAPSED_SINCE_LAUNCH"] = now - startTime;
		param["TIME_ELAPSED_SINCE_LAST_STEP"] = now - lastStepTime;
		// Moving the mark here makes each step's interval start where the last reported step
		// ended.
		lastStepTime = now;
		Singleton<FacebookManager>.Instance.SendAppEvent("PERFORMANCE_CHECK_M", now - startTime, param);
	}
}
