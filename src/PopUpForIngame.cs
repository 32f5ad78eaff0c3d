using DG.Tweening;

/// <summary>
/// SetData and OnHide are not virtual, so the manager's calls always run these empty versions.
/// </summary>
public class PopUpForIngame : EventDispatcher
{
	public PopUpForIngame()
	{
	}

	/**
	 * PopUp 을 보여줄 때 데이터가 있다면 데이터를 넣어주기 위한 메서드 
	 */
	public void SetData(PopUpData data)
	{
	}

	/**
	 * PopUp 를 숨겨줄 때 필요한 메서드  
	 */
	public void OnHide()
	{
	}
	
}
