/// <summary>
/// Invitation offer in game (popup 60): the invite button closes it and opens the friend invite list
/// (InGameInvitePopup).
/// </summary>
public class InviteFriendsPopup : PopupBase<InviteFriendsPopup>
{
	protected InviteFriendsPopup() { }

	public override void ShowPopup()
	{
		Open(POPUP_DEFINE.INVITE_FRIENDS_POPUP);
	}

	public void OnClickInvite()
	{
		if (isTween)
			return;
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Close();
		POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_INVITE_POPUP);
	}
}
