/// <summary>Popup ids used by the Facebook-login and free-life popups.</summary>
public static class PopupList
{
	public static class PopupIndex
	{
		public const int FREELIFE = 26;
		public const int FBLOGINSUC = 56;
	}
}
