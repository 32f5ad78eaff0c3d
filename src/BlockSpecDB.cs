using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The spec of every block code.
/// </summary>
public class BlockSpecDB : ScriptableObject
{
	public List<BlockSpec> blockSpecList = new List<BlockSpec>();

	/// <summary>
	/// Returns null for an unknown code.
	/// </summary>
	public BlockSpec getBlockSpec(string code)
	{
		return blockSpecList.Find(spec => spec.code == code);
	}
}
