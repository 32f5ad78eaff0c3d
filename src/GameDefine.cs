using System.Collections.Generic;

/// <summary>
/// Board geometry, block codes, scores, pool names and speeds of the in-game board.
/// </summary>
public class GameDefine
{
	// Board: MAX_COL columns of MAX_ROW rows; odd columns have no row 0 and sit half a row lower.
	// block_data therefore holds MAX_COL * MAX_ROW - MAX_COL / 2 entries (137).
	public const int MAX_COL = 13;
	public const int MAX_ROW = 11;
	// (MAX_COL - 1) * TILE_COL_INTERVAL = 6.144, so the board at x = -3.072 is centred.
	public const float TILE_COL_INTERVAL = 0.512f;
	public const float TILE_ROW_INTERVAL = 0.59f;
	public const float TILE_ROW_HALF_INTERVAL = 0.295f;

	// Block codes. General blocks are "b1".."b7"; a rocket code may carry a direction digit
	// ("r1".."r6") and a popcorn code its hit points ("opc1".."opc4").
	public const string BLOCK_RANDOM = "rnd";
	public const string ROCKET = "r";
	public const string TNT = "t";
	public static readonly List<string> UFO_CODES = new List<string> { "u1", "u2", "u3", "u4", "u5", "u6", "u7" };
	public const string ROCKETX2 = "rr";
	public const string TNTX2 = "tt";
	public const string UFOX2 = "uu";
	public const string TNT_ROCKET = "tr";
	public const string UFO_ROCKET = "ur";
	public const string UFO_TNT = "ut";
	public const string BLOCK_JACK_IN_THE_BOX = "oj";

	// Colour names of b1..b7, used in effect and trigger names ("BlockCrush" + name).
	public static readonly string[] EFFECT_BLOCK_COLOR_CODE = { "Red", "Yellow", "Green", "Blue", "Purple", "Orange", "Pink" };

	// Start boosters (item ids).
	public const int START_ITEM_UFO_IID = 6;
	public const int START_ITEM_TNT_IID = 7;
	public const int START_ITEM_ROCKET_IID = 8;

	// Scores.
	public const int MATCHING_SCORE = 20;
	public const int CREATE_ROCKET_SCORE = 30;
	public const int CREATE_TNT_SCORE = 40;
	public const int CREATE_UFO_SCORE = 50;
	public const int FINALE = 100;
	public const int BREAK_WOOD = 50;
	public const int BREAK_POPCORN = 100;
	public const int COLLECT_PLANE_SCORE = 50;
	public const int COLLECT_COLOR_PLANE_SCORE = 50;
	public const int COLLECT_JACK_IN_THE_BOX = 50;
	public const int COLLECT_BUBBLE = 50;
	public const int COLLECT_BRING_DOWN_SCORE = 100;

	// Pools (PathologicalGames SpawnPools in the Ingame scene).
	public const string BLOCK_POOL_NAME = "BlockPool";
	public const string EFFECT_POOL_NAME = "EffectPool";

	// Motion.
	public const float DROP_SPEED = 0.1f;
	public const float DROP_ACC = 0.005f;
	public const float ROCKET_INTERVAL = 0.05f;
	public const float COLLECTING_MAX_SCALE = 1.5f;
	public const string BLOCK_COLLECT_MOVE_LAYER = "Effect2";
}
