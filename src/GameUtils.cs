using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class GameUtils
{
	// 문자열 조합용 공용 빌더 (사용 전에 Length = 0)
	public static StringBuilder tempStringBuilder = new StringBuilder();

	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>현재 씬의 팝업 블로커를 켜고 끈다</summary>
	public static void ShowPopupBlocker(bool isActive)
	{
		if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
			Singleton<Lobby>.Instance.PopupBlocker.SetActive(isActive);
		else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(isActive);
	}

	/// <summary>UTC 시각을 유닉스 초로</summary>
	public static int ConvertToTimestamp(DateTime value)
	{
		return (int)(value.ToUniversalTime() - UnixEpoch).TotalSeconds;
	}

	/// <summary>ex) 20160203 13:50:52</summary>
	public static string GetAppEventNowLocalTime()
	{
		return DateTime.Now.ToString("yyyyMMdd HH:mm:ss");
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>마지막 레벨까지 깨서 game_level 이 레벨 수를 넘었는가</summary>
	public static bool IsUserReachedMaxLevel()
	{
		NetworkManager network = Singleton<NetworkManager>.Instance;
		return network.userInfo != null && network.levelInfoList != null && network.userInfo.game_level > network.levelInfoList.Count;
	}

	/// <summary>이미 결제한 유저에게는 스타터팩을 보이지 않는다</summary>
	public static bool IgnoreStartPack()
	{
		UserInfo_Jons user = Singleton<NetworkManager>.Instance.userInfo;
		return user == null || user.pay_count > 0;
	}

	public static string SetCommaText(int value)
	{
		return value.ToString("#,##0", System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>한 스테이지는 15 레벨: 1~15 는 1, 16 은 2</summary>
	public static int LevelToStage(int level)
	{
		return (level - 1) / 15 + 1;
	}
}
