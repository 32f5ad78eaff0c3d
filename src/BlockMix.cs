/*
 * Special block that keeps the list of block codes handed to SetMixTargetSlots.
 */
using System.Collections.Generic;

using UnityEngine;
using UniRx;
using ZalriBex;

public class BlockMix: SpecialBlock 
{

	protected List<string> _mergeBlockCodes;

	public BlockMix() 
	{
	}

	public void SetMixTargetSlots(List<string> mergeBlockCodes) {
		_mergeBlockCodes = mergeBlockCodes;
	}
}
