/// <summary>
/// 인게임 하드 아이템 iid.
/// </summary>
public static class Hard
{
	public const int IID_PUNCH = 2;
	public const int IID_CROSSBOW = 3;
	public const int IID_NETGUN = 4;
	public const int IID_DICE = 5;
}
