/// <summary>Level ball looks; the value is the index in StageManager.levelballSpriteList (2..6 are the trophy balls of star points 0..4).</summary>
public enum LevelBallType
{
	BASIC = 0,
	NORMAL = 1,
	HARD = 7,
	HARD2 = 8,
	LOCKED = 9,
}
