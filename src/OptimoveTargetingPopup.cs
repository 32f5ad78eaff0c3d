/// <summary>
/// Targeted bonus offer (popup 40): showing it reports set_ev_optimove_view; claiming earns the bonus of
/// package pid (set_ev_optimove_bonus) and closes.
/// </summary>
public class OptimoveTargetingPopup : PopupBase<OptimoveTargetingPopup>
{
	public int pid;

	protected OptimoveTargetingPopup() { }

	public override void ShowPopup()
	{
		if (Open(POPUP_DEFINE.OPTIMOVE_TARGETING_POPUP))
			Singleton<NetworkManager>.Instance.SendOptimovePopupShow();
	}

	public void OnClickClaim()
	{
		if (isTween)
			return;
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Singleton<NetworkManager>.Instance.SendOptimoveBonusEarn(pid, Close);
	}
}
