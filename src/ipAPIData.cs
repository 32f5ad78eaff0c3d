using System;

namespace Dorteria.GDPR
{
	/// <summary>
	/// ip-api 응답 (국가 코드 조회).
	/// </summary>
	[Serializable]
	public class ipAPIData
	{
		public string status;
		public string countryCode;
	}
}
