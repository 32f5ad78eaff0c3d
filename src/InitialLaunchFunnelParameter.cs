/// <summary>
/// Five parameter kinds, numbered 0 to 4, starting from Null.
/// </summary>
public enum InitialLaunchFunnelParameter
{
	Null,
	Guest,
	Facebook,
	Level,
	StepValue,
}
