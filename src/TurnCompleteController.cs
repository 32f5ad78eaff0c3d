/*
 * Holds a global flag telling whether the current turn has finished. It is set when the
 * TURNCOMPLETE step runs and when a level starts. SpecialBlockSpawner clears it while building a
 * special block, and level finish clears it too.
 */
using UnityEngine;
using System.Linq;

public class TurnCompleteController : MonoBehaviour, IController, IFlowController
{
	public static bool IS_TURN_COMPLETE;

	private LOGIC_SEQUENCE _logicSequence = LOGIC_SEQUENCE.TURNCOMPLETE;

	public LOGIC_SEQUENCE logicSequence
	{
	    get { return _logicSequence; }
	}

	public void execute(ObserverData data)
	{
		IS_TURN_COMPLETE = true;
	}

	private void TurnRockets()
	{
		var slots = MapDataManager.Instance.GetAllSlots();
		var blocks = slots.Where(t => t.getBlock() is BlockRocket).Select(t => t.getBlock());
		
		foreach (var block in blocks)
		{
			(block as BlockRocket).NextDirectionOnTurnEnd();
		}
	}

	public void Init()
	{
	}

	public void LevelStart()
	{
		IS_TURN_COMPLETE = true;
	}

	public void LevelFinish()
	{
		IS_TURN_COMPLETE = false;
	}
}
