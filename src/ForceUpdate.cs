using System;

/// <summary>
/// 버전 체크 응답의 업데이트 안내: force 1 이면 강제 업데이트.
/// </summary>
[Serializable]
public class ForceUpdate
{
	public int version;
	public int force;
	public string title;
	public string message;
	public string link;
}
