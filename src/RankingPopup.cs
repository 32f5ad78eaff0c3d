using UnityEngine.UI;

/// <summary>League ranking in the lobby (popup 12): one row per league member with rank and medals.</summary>
public class RankingPopup : PopupBase<RankingPopup>
{
	public const int RANKING_POPUP = 12;

	public Text[] txtRows;

	protected RankingPopup() { }

	public override void ShowPopup()
	{
		if (!Open(RANKING_POPUP))
			return;
		var members = Singleton<NetworkManager>.Instance.leagueMemberList;
		for (int i = 0; i < txtRows.Length; i++)
		{
			bool has = members != null && i < members.Count;
			txtRows[i].text = has ? string.Format("{0}. {1}  {2}", i + 1, members[i].name, members[i].honor_point) : string.Empty;
		}
	}

	public void OnClose()
	{
		Close();
	}
}
