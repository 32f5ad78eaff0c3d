/// <summary>
/// Popup ids queued by name. The "can't shuffle" game over shows the level fail popup.
/// </summary>
public static class POPUP_NAME
{
	public static readonly int CantNextShuffle = POPUP_DEFINE.LEVEL_FAIL_POPUP;
}
