/// <summary>Starter package offer in game, opened from the queue when the coins run short; buying closes it.</summary>
public class InGameStarterPackPopup : StarterPackPopup<InGameStarterPackPopup>
{
	protected InGameStarterPackPopup() : base(POPUP_DEFINE.INGAME_STARTERPACK_POPUP, "OPEN_STARTER_PACK_INGAME") { }
}
