using DG.Tweening;

/// <summary>
/// SetData and OnHide are virtual so subclasses can override them; these base versions do nothing.
/// </summary>
public class PopUpForIngame : EventDispatcher
{
	public PopUpForIngame()
	{
	}

	/**
	 * PopUp 을 보여줄 때 데이터가 있다면 데이터를 넣어주기 위한 메서드 
	 */
	public virtual void SetData(PopUpData data)
	{
	}

	/**
	 * PopUp 를 숨겨줄 때 필요한 메서드  
	 */
	public virtual void OnHide()
	{
	}
	
}
