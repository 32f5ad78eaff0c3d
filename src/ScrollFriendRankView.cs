using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Friends' ranking strip of the level popups for one level; shown by SetLevel, hidden by OnClose.</summary>
public class ScrollFriendRankView : MonoBehaviour
{
	public Text txtLevel;
	public Text[] txtRows;
	public int level;

	public void SetLevel(int gid)
	{
		level = gid;
		gameObject.SetActive(true);
		if (txtLevel != null)
			txtLevel.text = gid.ToString();
		// The Facebook friends (the player's own row among them, RefreshRankData) who reached this level, furthest first.
		List<UserInfo_Jons> friends = Singleton<NetworkManager>.Instance.friendsList;
		List<UserInfo_Jons> reached = Singleton<FacebookManager>.Instance.isFBLogin && friends != null ? friends.FindAll(f => f.game_level >= gid) : new List<UserInfo_Jons>();
		reached.Sort((a, b) => b.game_level.CompareTo(a.game_level));
		for (int i = 0; i < txtRows.Length; i++)
			txtRows[i].text = i < reached.Count ? string.Format("{0}. {1}  {2}", i + 1, reached[i].name, reached[i].game_level) : string.Empty;
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}
}
