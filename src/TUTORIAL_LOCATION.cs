/// <summary>
/// Values of TutorialInfo_Json.location; in-game tutorials use 0.
/// </summary>
public static class TUTORIAL_LOCATION
{
	public const int UPPER = 0;
}
