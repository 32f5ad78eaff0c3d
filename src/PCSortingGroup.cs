using UnityEngine;

namespace ZalriBex
{
	/// <summary>
	/// Puts every sprite under this object on one sorting layer and order.
	/// </summary>
	public class PCSortingGroup : MonoBehaviour
	{
		public string SortingLayer = "Default";
		public int SortingLayerIndex;

		public void Apply()
		{
			foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>(true))
			{
				sprite.sortingLayerName = SortingLayer;
				sprite.sortingOrder = SortingLayerIndex;
			}
		}
	}
}
