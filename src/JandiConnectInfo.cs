using System;

/// <summary>
/// Jandi 메시지의 한 줄: 제목과 내용.
/// </summary>
[Serializable]
public class JandiConnectInfo
{
	public string title;
	public string description;

	public JandiConnectInfo()
	{
	}

	public JandiConnectInfo(string title, string description)
	{
		this.title = title;
		this.description = description;
	}
}
