using System;
using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// Everything the board needs to know about one block code: its prefab (which carries the block's
/// class), its effects and sprites, and how it behaves.
/// </summary>
[Serializable]
public class BlockSpec
{
	public string code;
	public GameObject prefab;
	public GameObject breakEffectPrefab;
	public GameObject createEffectPrefab;
	public GameObject RunEffectPrefab;
	public GameObject RunEffectPrefab2;
	public SpriteAtlas blockAtlas;
	// False for pieces that never fall (holes, fixed obstacles).
	public bool IsDropEnable = true;
	// Bring-down pieces are collected when they reach a bottom slot.
	public bool ISBringDownBlock;
	// Item ids that may be used on this block.
	public int[] AttackEnableHardItemList = new int[0];
}
