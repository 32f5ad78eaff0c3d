/*
 * Holds references to one booster button's parts and lets callers toggle each part; every toggle
 * goes through a helper that skips unassigned references, so missing marks are ignored. Only the
 * check and lock toggles also record their state, exposed as IsChecked and IsLocked. The text and
 * colour setters write straight to their components.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ToyParty.UI
{
	/// <summary>
	/// One start-booster button of the level info popup: its count, "+" (buy), check, free, lock and
	/// highlight marks. IsLocked and IsChecked follow the last SetActiveLocked/SetActiveCheck.
	/// </summary>
	public class UILevelInfoBooster : MonoBehaviour
	{
		public RectTransform Pivot;
		public Button ItemButton;
		public Image imgBG;
		public Text txtRemainCount;
		public Text txtLevelUnlock;
		public GameObject goIcon;
		public GameObject goRemainCount;
		public GameObject goAddItem;
		public GameObject goCheck;
		public GameObject goSelectFX;
		public GameObject goFree;
		public GameObject goLocked;
		public GameObject goLockedImage;
		public GameObject goLevelLockText;
		public GameObject goBestItem;
		public GameObject goTalkBubble;

		public bool IsLocked { get; private set; }
		public bool IsChecked { get; private set; }

		/// <summary>
		/// Falls back to the button's own position when no icon is set, so the getter returns a
		/// position even without an icon.
		/// </summary>
		public Vector3 ItemMoveToPosition
		{
			get { return goIcon != null ? goIcon.transform.position : transform.position; }
		}

		private static void Show(GameObject go, bool active)
		{
			if (go != null)
				go.SetActive(active);
		}

		public void SetActiveIcon(bool active) { Show(goIcon, active); }
		public void SetActiveRemainCount(bool active) { Show(goRemainCount, active); }
		public void SetActiveAddItem(bool active) { Show(goAddItem, active); }
		public void SetActiveSelectFX(bool active) { Show(goSelectFX, active); }
		public void SetActiveFree(bool active) { Show(goFree, active); }
		public void SetActiveLockedImage(bool active) { Show(goLockedImage, active); }
		public void SetActiveLevelLockText(bool active) { Show(goLevelLockText, active); }
		public void SetActiveTalkBubble(bool active) { Show(goTalkBubble, active); }

		/// <summary>
		/// IsChecked changes even if goCheck is unassigned, so the state and the visible mark can
		/// differ.
		/// </summary>
		public void SetActiveCheck(bool active)
		{
			IsChecked = active;
			Show(goCheck, active);
		}

		public void SetActiveLocked(bool active)
		{
			IsLocked = active;
			Show(goLocked, active);
		}

		/// <summary>
		/// Scale is applied even when hiding; calling with active false and no scale resets it to
		/// 1.
		/// </summary>
		public void SetActiveBestItem(bool active, float scale = 1f)
		{
			Show(goBestItem, active);
			if (goBestItem != null)
				goBestItem.transform.localScale = Vector3.one * scale;
		}

		public void SetBGColor(Color color) { imgBG.color = color; }
		public void SetRemainCount(int count) { txtRemainCount.text = count.ToString(); }
		public void SetRemainCountColor(Color color) { txtRemainCount.color = color; }
		public void SetLevelUnlockText(int level) { txtLevelUnlock.text = level.ToString(); }
	}
}
