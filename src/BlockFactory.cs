using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes every board block: looks up the code's spec, spawns the spec's prefab (which carries the
/// block's class) from the block pool and sets it up. Codes may carry a trailing parameter digit
/// on top of a spec code: "r3" is a rocket facing direction 3, "opc2" a popcorn with 2 hits left.
/// </summary>
public class BlockFactory : Singleton<BlockFactory>
{
	[SerializeField]
	private BlockSpecDB _blockSpecDB = null;

	private List<Block> _activatedBlocks = new List<Block>();

	public Block GetBlock(string code)
	{
		BlockSpec spec = _blockSpecDB.getBlockSpec(code);
		if (spec == null && code.Length > 1)
		{
			spec = _blockSpecDB.getBlockSpec(code.Substring(0, code.Length - 1));
		}

		Block block = Singleton<HSPoolManager>.Instance.GetBlock(spec.prefab.name).GetComponent<Block>();
		// A pooled special keeps the flag of its last use; callers that want the creation effect
		// set it after this call.
		if (block is SpecialBlock)
		{
			(block as SpecialBlock).UseCreateEffect = false;
		}
		block.SetData(spec);
		block.ShowFromPool();

		if (code != spec.code)
		{
			if (block is BlockPopCorn)
			{
				(block as BlockPopCorn).SetPhase(code);
			}
			else if (block is BlockRocket)
			{
				(block as BlockRocket).SetDirection(code);
			}
		}

		_activatedBlocks.Add(block);
		return block;
	}

	/// <summary>
	/// A block named in the level data; specials placed this way show no creation effect.
	/// </summary>
	public Block GetBlockOnLevelStart(string code)
	{
		return GetBlock(code);
	}

	/// <summary>
	/// A general block of one of the colours this level drops.
	/// </summary>
	public Block GetRandomBlock()
	{
		List<string> codes = Singleton<MapDataManager>.Instance.allDropBlocks.FindAll(MapDataManager.IsGeneralBlockCode);
		return GetBlock(codes[Random.Range(0, codes.Count)]);
	}

	/// <summary>
	/// A UFO of one of the colours this level drops.
	/// </summary>
	public Block GetRandomUFO()
	{
		List<string> codes = Singleton<MapDataManager>.Instance.allDropBlocks.FindAll(MapDataManager.IsGeneralBlockCode);
		return GetBlock("u" + codes[Random.Range(0, codes.Count)][1]);
	}

	public void ReturnBlock(Block block)
	{
		block.OnReturnToPool();
		_activatedBlocks.Remove(block);
		Singleton<HSPoolManager>.Instance.ReturnBlock(block);
	}

	/// <summary>
	/// Sends every block still out back to the pool.
	/// </summary>
	public void LevelFinish()
	{
		List<Block> blocks = new List<Block>(_activatedBlocks);
		foreach (Block block in blocks)
		{
			ReturnBlock(block);
		}
	}
}
