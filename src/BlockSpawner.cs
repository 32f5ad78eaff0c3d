/*
 * Refills the top slot of one column. When that slot is empty and nothing in the column is locked,
 * Update takes a block from BlockFactory, places it at the spawner and starts its drop into the
 * slot in the same frame. Block codes come first from the column's fixed default list, in order,
 * and then from weighted random draws over the column's drop rates. A static state shared by every
 * spawner lets LockByTime and UnLock pause all columns at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UniRx;

public class BlockSpawner : MonoBehaviour
{
	private TileSlot _connectedSlot;
	private BlockFactory _blockFactory;
	private Block _droppingBlock;
	private Queue<Block> _queue = new Queue<Block>();
	private bool _isDropTime = true;
	private int _col;
	private List<BlockCodeAndCount> _dropRates;
	private Queue<String> _defaultDropBlocks = new Queue<String>();

	[SerializeField]
	public static BLOCK_SPAWNER_STATE _currentState = BLOCK_SPAWNER_STATE.IDLE;

	private int _totalPercent;
	private Transform _lastSpawnBlock;

	void Start()
	{
		_blockFactory = BlockFactory.Instance;
	}

	public static void LockByTime()
	{
		_currentState = BLOCK_SPAWNER_STATE.LOCK;
	}

	public static void UnLock()
	{
		_currentState = BLOCK_SPAWNER_STATE.IDLE;
	}

	public void ConnectSlot(TileSlot slot)
	{
		_connectedSlot = slot;
		_col = _connectedSlot.col;
		SetDefaultDropBlocks();
		SetDropRate();
	}

	private void SetDefaultDropBlocks()
	{
		var defaultDropBlockDic = Singleton<MapDataManager>.Instance.dicDefaultDropBlocks;
		if (defaultDropBlockDic.ContainsKey(_col))
		{
			List<string> defaultBlocks = defaultDropBlockDic[_col];
			foreach (var code in defaultBlocks)
			{
				_defaultDropBlocks.Enqueue(code);
			}
		}
	}

	private void SetDropRate()
	{
		MapDataManager manager = Singleton<MapDataManager>.Instance;
		var targetList = manager.dicDropRate[_col];
		// Sorting only orders the cumulative ranges; each code's chance stays its percentage
		// divided by the total.
		_dropRates = targetList.OrderBy(rate => rate.percentage).ToList();
		_totalPercent = 0;
		foreach (BlockCodeAndCount data in _dropRates)
		{
			_totalPercent += data.percentage;
		}
	}

	void Update()
	{
		if (CheckSpawnEnable() == true)
		{
			Spawn();
			Drop();
		}
	}

	private bool CheckSpawnEnable()
	{
		if (_currentState == BLOCK_SPAWNER_STATE.LOCK || DropController.DROP_LOCK || Singleton<GameManager>.Instance.IsLevelFinish)
		{
			return false;
		}
		// _connectedSlot is tested first, so _dropRates is never read before ConnectSlot has set
		// it.
		if (_connectedSlot == null || _connectedSlot.IsEmpty() == false || _dropRates.Count <= 0 || _connectedSlot.currentState == TILE_SLOT_STATE.LOCK)
		{
			return false;
		}

		MapDataManager manager = Singleton<MapDataManager>.Instance;
		// A single locked slot anywhere in the column blocks spawning for that column.
		for (int i = 0; i < GameDefine.MAX_ROW; i++)
		{
			var slot = manager.getTileSlot(_col, i);
			if (slot != null && slot.currentState == TILE_SLOT_STATE.LOCK)
			{
				return false;
			}
		}
		return true;
	}

	private void Spawn()
	{
		if (_connectedSlot.currentState != TILE_SLOT_STATE.LOCK)
		{
			string code = getCode();

			if (string.IsNullOrEmpty(code) == true)
				return;
			
			Block block = _blockFactory.GetBlock(code);
			block.transform.SetParent(_connectedSlot.transform.parent);
			block.transform.localPosition = transform.localPosition;
			// The block stays inactive until Drop, in the same Update, connects it and starts its
			// fall.
			block.gameObject.SetActive(false);
			_queue.Enqueue(block);
			ReplaceSpawnBlock(block);

			_lastSpawnBlock = block.transform;
		}
	}

	void ReplaceSpawnBlock(Block block)
	{
		if (_lastSpawnBlock != null)
		{
			var lastSpawnPos = _lastSpawnBlock.localPosition;
			// If the previous block is still at or above the spawner, the new one is stacked 2
			// units above it; for example, a spawner at y 5 and a last block at 5.4 put the new
			// block at 7.4.
			if (lastSpawnPos.y >= transform.localPosition.y)
			{
				var pos = _lastSpawnBlock.localPosition;
				pos.y += 2;
				block.transform.localPosition = pos;
			}
		}
	}

	private string getCode()
	{
		string code = "";
		if (_defaultDropBlocks.Count > 0)
		{
			code = _defaultDropBlocks.Dequeue();
		}
		else
		{
			code = GetBlockCodeByPercent();
		}
		return code;
	}

	private void Drop()
	{
		if (_queue.Count > 0)
		{
			_droppingBlock = _queue.Dequeue();
			_connectedSlot.connectBlock(_droppingBlock);
			_droppingBlock.Drop(_connectedSlot);
			_droppingBlock.gameObject.SetActive(true);
			_isDropTime = false;
		}
	}

	private void CheckDropBlockExit()
	{
		if (_droppingBlock == null)
			return;
		var pos = _droppingBlock.transform.localPosition;
		if (pos.y <= transform.localPosition.y - 0.5f)
		{
			_droppingBlock = null;
			_isDropTime = true;
		}
	}

	private string GetBlockCodeByPercent()
	{
		List<BlockCodeAndCount> dataList = _dropRates;
		// Integer Random.Range gives a value from 0 to _totalPercent - 1. With rates 20, 30 and
		// 50, a draw of 35 is not below 20 but is below 50, so the second code wins; an empty
		// string means no pick, and Spawn skips that frame.
		float targetPercentage = Mathf.Round(UnityEngine.Random.Range(0, _totalPercent));
		int sum = 0;
		foreach (BlockCodeAndCount data in dataList)
        {
            sum += data.percentage;
            if (targetPercentage < sum)
            {
				return data.code;
			}
        }
		return "";
	}
}
