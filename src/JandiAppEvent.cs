using System;
using System.Collections.Generic;

/// <summary>
/// Jandi 웹훅 메시지 본문 (JsonFx 로 직렬화된다).
/// </summary>
[Serializable]
public class JandiAppEvent
{
	public string body;
	public string connectColor;
	public List<JandiConnectInfo> connectInfo;
}
