using System;

/// <summary>
/// Graph API 친구 목록 응답 (me/friends, me/invitable_friends).
/// </summary>
[Serializable]
public class FB_Friends
{
	public FB_Friends_Data[] data;
}
