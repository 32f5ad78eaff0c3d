/// <summary>
/// Kinds of board objects named in analytics and goal images.
/// </summary>
public class HexaObjectDefine
{
	public enum BlockType
	{
		None,
		Normal,
		Boomerang,
		HorizontalRocket,
		VerticalRocket,
		TNT,
		UFO,
	}

	public enum ColorType
	{
	}

	public enum ObstacleType
	{
		None,
		WoodBlock,
		JackInTheBox,
		TeddyBear,
		Shield,
		Bunny,
		BringDown_1,
		SplashTile,
		MiddleLayerObstacle,
	}
}
