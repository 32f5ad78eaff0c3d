namespace Dorteria.GDPR
{
	/// <summary>
	/// 개인정보보호 동의 상태 (서버에 int 로 전송).
	/// </summary>
	public enum GDPR_STATUS
	{
		NONE = 0,
		ACCEPTED = 1,
		REJECTED = 2,
	}
}
