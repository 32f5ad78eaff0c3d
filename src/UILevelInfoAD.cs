using UnityEngine;

namespace ToyParty.UI
{
	/// <summary>The "watch an ad for a booster" frame of the level info popup.</summary>
	public class UILevelInfoAD : MonoBehaviour
	{
		public Transform ADBtnTransform;

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}
	}
}
