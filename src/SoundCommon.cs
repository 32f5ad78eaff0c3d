/// <summary>
/// 사운드 이름 (AudioManager 에 넘기는 키).
/// </summary>
public static class SoundCommon
{
	/// <summary>
	/// Every value is its constant's name in lower case, so a key can be read straight off the
	/// name; they are listed in ordinal order of name.
	/// </summary>
	public const string BALLOON = "balloon";
	public const string BEACH_BALL = "beach_ball";
	public const string BLOCK_FLOWER_COLLECTING = "block_flower_collecting";
	public const string BLOCK_FLOWER_DROP = "block_flower_drop";
	/// <summary>
	/// The bronze, silver, gold and crystal trophy keys share the _trophy_clear ending.
	/// </summary>
	public const string BRONZE_TROPHY_CLEAR = "bronze_trophy_clear";
	public const string BUBBLE_POP = "bubble_pop";
	public const string BUTTON_CLICK = "button_click";
	public const string CRYSTAL_TROPHY_CLEAR = "crystal_trophy_clear";
	public const string DART = "dart";
	public const string DROP_END = "drop_end";
	public const string FINALE_TOYPARTY = "finale_toyparty";
	public const string GACHA_BALL_OPEN = "gacha_ball_open";
	public const string GACHA_MACHINE = "gacha_machine";
	public const string GET_COIN_UI = "get_coin_ui";
	public const string GET_LIFE_UI = "get_life_ui";
	public const string GET_MEDAL_UI = "get_medal_ui";
	public const string GOLD_TROPHY_CLEAR = "gold_trophy_clear";
	/// <summary>
	/// INGAME_BGM, LEVEL_CLEAR_BGM and LOBBY_BGM are the only keys here ending in _bgm.
	/// </summary>
	public const string INGAME_BGM = "ingame_bgm";
	public const string INGAME_START_POPUP = "ingame_start_popup";
	/// <summary>
	/// These two names keep mixed case, but their values are lower case like the rest.
	/// </summary>
	public const string Icon_Move = "icon_move";
	public const string Icon_Move_Crystal = "icon_move_crystal";
	public const string JACK_ACTIVE = "jack_active";
	public const string JACK_IDLE = "jack_idle";
	public const string LEVEL_CLEAR = "level_clear";
	public const string LEVEL_CLEAR_BGM = "level_clear_bgm";
	public const string LEVEL_SUPER_CLEAR = "level_super_clear";
	public const string LOBBY_BGM = "lobby_bgm";
	public const string MATCH = "match";
	public const string MATCH_MISS = "match_miss";
	public const string NET_GUN = "net_gun";
	public const string NEW_ITEM = "new_item";
	public const string ONE_CELAR_LEVEL_BALL = "one_celar_level_ball";
	public const string ONE_CLEAR_HAT_OFF = "one_clear_hat_off";
	public const string POP_CORN_BOOM = "pop_corn_boom";
	public const string POP_CORN_COLLECTING = "pop_corn_collecting";
	public const string PUNCH_GUN = "punch_gun";
	public const string ROCKET_2_RUN = "rocket_2_run";
	public const string ROCKET_CREATION = "rocket_creation";
	public const string ROCKET_RUN = "rocket_run";
	public const string ROCKET_TNT = "rocket_tnt";
	public const string SHUFFLE = "shuffle";
	public const string SILVER_TROPHY_CLEAR = "silver_trophy_clear";
	public const string TITLE_MOVE = "title_move";
	public const string TNT_2_RUN = "tnt_2_run";
	public const string TNT_CREATION = "tnt_creation";
	public const string TNT_RUN = "tnt_run";
	public const string UFO_2 = "ufo_2";
	public const string UFO_CREATION = "ufo_creation";
	public const string UFO_ROCKET = "ufo_rocket";
	public const string UFO_RUN = "ufo_run";
	public const string UFO_RUN_BOOM = "ufo_run_boom";
	public const string UFO_TNT = "ufo_tnt";
	public const string WOOD = "wood";

	/// <summary>
	/// Each member shares its name with a constant above, so lowercasing its ToString() yields that
	/// constant's key, e.g. MATCH_MISS gives "match_miss".
	/// </summary>
	public enum EnumBlockActionSound { MATCH, MATCH_MISS, DROP_END }
	/// <summary>
	/// Holds only the three creation keys, in order rocket, TNT, UFO, values 0 to 2.
	/// </summary>
	public enum EnumSpecialBlockCreationSound { ROCKET_CREATION, TNT_CREATION, UFO_CREATION }
	/// <summary>
	/// Underlying values follow declaration order from 0, e.g. ROCKET_TNT is 6 and UFO_TNT 8;
	/// inserting or reordering members shifts the numbers of those after it.
	/// </summary>
	public enum EnumSpecialBlockActionSound { ROCKET_RUN, ROCKET_2_RUN, TNT_RUN, TNT_2_RUN, UFO_RUN, UFO_2, ROCKET_TNT, UFO_ROCKET, UFO_TNT }
	/// <summary>
	/// A single member, so its underlying value is 0, the default of the enum.
	/// </summary>
	public enum EnumSpecialBlockCompleteSound { UFO_RUN_BOOM }
}
