using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// LOGIC_SEQUENCE.SPECIAL_BLOCK: fires the tapped special block through SpecialBlockController.
/// Rockets, TNTs and UFOs touching it are first pulled onto the tapped slot and merged with it into
/// one combo piece, which fires instead.
/// </summary>
public class SpecialBlockFlowController : MonoBehaviour, IController, IFlowController
{
	private LOGIC_SEQUENCE _logicSequence = LOGIC_SEQUENCE.SPECIAL_BLOCK;
	public LOGIC_SEQUENCE logicSequence { get { return _logicSequence; } }

	public void Init()
	{
	}

	public void LevelStart()
	{
	}

	public void LevelFinish()
	{
	}

	/// <summary>
	/// Param 0 is the tapped slot.
	/// </summary>
	public void execute(ObserverData data)
	{
		TileSlot slot = data.getParams(0) as TileSlot;
		Block block = slot.getBlock();

		List<TileSlot> mergeSlots = new List<TileSlot>();
		if (IsMergeable(block))
		{
			foreach (TileSlot around in Singleton<MapDataManager>.Instance.GetAroundSixSlots(slot.col, slot.row))
			{
				if (IsMergeable(around.getBlock()))
				{
					mergeSlots.Add(around);
				}
			}
		}

		if (mergeSlots.Count == 0)
		{
			Singleton<SpecialBlockController>.Instance.AddTriggerTile(slot);
		}
		else
		{
			Merge(slot, mergeSlots);
		}
	}

	/// <summary>
	/// A settled rocket, TNT or UFO; combo pieces don't merge again.
	/// </summary>
	private bool IsMergeable(Block block)
	{
		if (block == null || block.currentState != BLOCK_STATE.IDLE || block.currentDropState != BLOCK_DROP_STATE.IDLE)
		{
			return false;
		}
		return block is BlockRocket || block is BlockTNT || block is BlockUFO;
	}

	/// <summary>
	/// Drops stay locked while the touching pieces slide onto the tapped slot; when the last one
	/// arrives the combo replaces the tapped piece and fires.
	/// </summary>
	private void Merge(TileSlot slot, List<TileSlot> mergeSlots)
	{
		DropController.ADDDropLockCount(GetType());

		List<Block> blocks = new List<Block> { slot.getBlock() };
		foreach (TileSlot mergeSlot in mergeSlots)
		{
			blocks.Add(mergeSlot.getBlock());
		}
		List<string> codes = blocks.ConvertAll(b => b.code);
		string mixCode = GetMixCode(blocks);

		slot.RemoveAdjacencySpecialBlockEffect();
		int remain = mergeSlots.Count;
		foreach (TileSlot mergeSlot in mergeSlots)
		{
			Block mergeBlock = mergeSlot.getBlock();
			mergeSlot.RemoveAdjacencySpecialBlockEffect();
			mergeSlot.disconnectBlock();
			mergeBlock.ChangeLayer("Effect2", 0);
			mergeBlock.MergeToSpecialBlock(slot, () =>
			{
				remain--;
				if (remain == 0)
				{
					FireMix(slot, mixCode, codes);
				}
			});
		}
		AudioManager.PlayEffect(SoundCommon.MATCH);
	}

	/// <summary>
	/// The strongest pair among the merged pieces decides the combo: two UFOs, UFO and TNT, UFO and
	/// rocket, two TNTs, TNT and rocket, two rockets.
	/// </summary>
	private string GetMixCode(List<Block> blocks)
	{
		int ufo = 0;
		int tnt = 0;
		foreach (Block block in blocks)
		{
			if (block is BlockUFO)
			{
				ufo++;
			}
			else if (block is BlockTNT)
			{
				tnt++;
			}
		}

		if (ufo >= 2)
		{
			return GameDefine.UFOX2;
		}
		if (ufo == 1)
		{
			return tnt > 0 ? GameDefine.UFO_TNT : GameDefine.UFO_ROCKET;
		}
		if (tnt >= 2)
		{
			return GameDefine.TNTX2;
		}
		if (tnt == 1)
		{
			return GameDefine.TNT_ROCKET;
		}
		return GameDefine.ROCKETX2;
	}

	/// <summary>
	/// Two UFOs run on their own (own drop lock, then the DROP step); every other combo fires in a
	/// SpecialBlockController round, which takes its drop lock before this one is released.
	/// </summary>
	private void FireMix(TileSlot slot, string mixCode, List<string> codes)
	{
		slot.DestroyBlock();

		BlockMix mix = Singleton<BlockFactory>.Instance.GetBlock(mixCode) as BlockMix;
		mix.SetMixTargetSlots(codes);
		mix.transform.SetParent(slot.transform);
		mix.transform.localPosition = Vector2.zero;
		slot.connectBlock(mix);

		if (mix is BlockUFOX2)
		{
			(mix as BlockUFOX2).Run();
		}
		else
		{
			Singleton<SpecialBlockController>.Instance.AddTriggerTile(slot);
		}

		DropController.DecreaseDropLockCount();
	}
}
