using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace ToyParty.UI
{
	/// <summary>One goal slot of the level info popup: the goal block's icon and the count to collect.</summary>
	public class UILevelInfoGoal : MonoBehaviour
	{
		public SpriteAtlas blockAtlas;
		public Image imgIcon;
		public Text txtCount;

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		public void SetIcon(string code)
		{
			imgIcon.sprite = blockAtlas.GetSprite(code);
		}

		public void SetCount(int count)
		{
			txtCount.text = count.ToString();
		}
	}
}
