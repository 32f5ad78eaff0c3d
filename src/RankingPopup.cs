using UnityEngine.UI;

/// <summary>League ranking in the lobby (popup 12): one row per league member with rank and medals, and the
/// player's world ranks by level, gold trophy and crystal trophy (get_world_rank).</summary>
public class RankingPopup : PopupBase<RankingPopup>
{
	public const int RANKING_POPUP = 12;

	public Text[] txtRows;
	public Text[] txtWorldRanks;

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
		NetworkManager nm = Singleton<NetworkManager>.Instance;
		nm.GetWorldRankByLevel((top, champ, my) => SetWorldRank(0, my), () => SetWorldRank(0, -1));
		nm.GetWorldRankByGoldTrophy((top, champ, my) => SetWorldRank(1, my), () => SetWorldRank(1, -1));
		nm.GetWorldRankByCrystalTrophy((top, champ, my) => SetWorldRank(2, my), () => SetWorldRank(2, -1));
	}

	void SetWorldRank(int index, int myRank)
	{
		txtWorldRanks[index].text = myRank > 0 ? myRank.ToString() : "-";
	}

	public void OnClose()
	{
		Close();
	}
}
