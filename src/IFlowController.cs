/// <summary>
/// Runs one step of the turn; GameManager.executeLogic finds it by its logicSequence.
/// </summary>
public interface IFlowController
{
	LOGIC_SEQUENCE logicSequence { get; }
	void execute(ObserverData data);
}
