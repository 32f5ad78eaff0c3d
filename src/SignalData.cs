/// <summary>
/// Payload sent with a signal.
/// </summary>
public class SignalData<T>
{
}
