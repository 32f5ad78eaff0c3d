using UnityEngine;
using UnityEngine.UI;

/// <summary>Friends' ranking strip of the level popups for one level; shown by SetLevel, hidden by OnClose.</summary>
public class ScrollFriendRankView : MonoBehaviour
{
	public Text txtLevel;
	public int level;

	public void SetLevel(int gid)
	{
		level = gid;
		gameObject.SetActive(true);
		if (txtLevel != null)
			txtLevel.text = gid.ToString();
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}
}
