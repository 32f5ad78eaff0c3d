/*
 * Fills the level's "bcr" slots so that each connected group of them gets a single random general
 * block code. Candidate codes are taken from MapDataManager.allDropBlocks, and each unvisited
 * target slot starts a flood fill across neighbouring target slots. Every placed block is added to
 * the block-count dictionary it was given. Once filling ends, the working collections are cleared,
 * including the target dictionary it was passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClusteringBlockPlaceController : MonoBehaviour, System.IDisposable
{
    private Dictionary<string, TileSlot> _targetSlots;
    private MapDataManager _mapDataManager;
    private BlockFactory _blockFactory;
    private Dictionary<string, int> _dicCreatedBlockCount;

    private Dictionary<string, TileSlot> _checkedSlots = new Dictionary<string, TileSlot>();
    private List<string> _generalBlockCodes = new List<string>();

    public void SetClustering(Dictionary<string, TileSlot> targetSlots, Dictionary<string, int> dicBlockCount)
    {
        // Kept as a reference, so the counts added here land in the caller's dictionary.
        _dicCreatedBlockCount = dicBlockCount;
        SetClusteringTargetCodes();
        _mapDataManager = Singleton<MapDataManager>.Instance;
        _blockFactory = Singleton<BlockFactory>.Instance;
        _targetSlots = targetSlots;
        var keys = targetSlots.Keys;
        foreach (var key in keys)
        {
            var slot = targetSlots[key];
            // A code is drawn for every key but used only when that key starts a new group; slots
            // already reached by an earlier fill keep that group's code.
            var code = GetCode();
            if (_checkedSlots.ContainsKey(slot.name) == false)
            {
                CheckTheSlot(slot, code);
            }
        }
        // _targetSlots is the caller's own dictionary, so clearing it here also empties the
        // caller's collection.
        Dispose();
    }

    private void SetClusteringTargetCodes()
    {
        var allBlocks = Singleton<MapDataManager>.Instance.allDropBlocks;
        for (int i = 0; i < allBlocks.Count; i++)
        {
            var s = allBlocks[i];
            char f = s[0];
            if (f.Equals('b'))
            {
                // Keeps "b" codes whose second character is a digit below 9, so "b3" qualifies and
                // "b9" does not; the second character is expected to be a digit.
                if (int.Parse(s[1].ToString()) < 9)
                {
                    _generalBlockCodes.Add(s);
                }
            }
        }
    }

    private string GetCode()
    {
        // The integer Random.Range excludes Count, so any valid index can be picked; the list must
        // not be empty.
        var index = Random.Range(0, _generalBlockCodes.Count);
        var code = _generalBlockCodes[index];
        return code;
    }

    void CheckTheSlot(TileSlot slot, string targetCode)
    {
        _checkedSlots[slot.name] = slot;
        SetBlock(slot, targetCode);
        List<TileSlot> around = _mapDataManager.GetAroundSixSlots(slot.col, slot.row);
        foreach (var aroundTile in around)
        {
            if (_checkedSlots.ContainsKey(aroundTile.name))
                continue;
            // The fill only spreads into slots that are also clustering targets, so separate "bcr"
            // groups get codes drawn separately.
            if (_targetSlots.ContainsKey(aroundTile.name))
            {
                CheckTheSlot(aroundTile, targetCode);
            }
        }
    }

    void SetBlock(TileSlot slot, string code)
    {
        var block = _blockFactory.GetBlock(code);
        slot.connectBlockOnLevelStart(block);
        block.transform.SetParent(slot.transform);
        block.transform.localPosition = Vector2.zero;
        AddCreateBlockAndCount(block.code);
    }

    private void AddCreateBlockAndCount(string code)
    {
        if(_dicCreatedBlockCount.ContainsKey(code) == false)
        {
            _dicCreatedBlockCount[code] = 0;
        }
        _dicCreatedBlockCount[code]++;
    }

    public void Dispose()
    {
        _checkedSlots.Clear();
        _checkedSlots = null;
        _targetSlots.Clear();
        _targetSlots = null;
        _generalBlockCodes.Clear();
        _generalBlockCodes = null;
        _mapDataManager = null;
        _blockFactory = null;
    }
}
