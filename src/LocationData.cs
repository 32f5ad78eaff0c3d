using System;

namespace Dorteria.GDPR
{
	/// <summary>
	/// 위치 조회 응답 (JsonUtility).
	/// </summary>
	[Serializable]
	public class LocationData
	{
		public string countryCode;
	}
}
