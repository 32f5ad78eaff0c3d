using System;

/// <summary>
/// One level as the server sends it (see LevelDataParser and BlockPlaceController for the formats).
/// </summary>
[Serializable]
public class LevelData
{
	public int gid;
	public int move;
	public string block_data;
	public string block_cover_data;
	public string drop_block_data;
	public string drop_rate;
	public string goal_data;
	public int star_point_1;
	public int star_point_2;
	public int star_point_3;
}
