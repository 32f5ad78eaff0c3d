/*
 * Looks for groups of neighbouring slots that share a block code and sets each block's preview
 * icon to the special block that group size would produce, or back to "0". A second pass gives a
 * hint effect to special blocks that sit next to other special blocks and removes it from every
 * other slot. Check runs both passes in that order and is called after level setup and after each
 * completed drop.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BlockPreviewIconController : Singleton<BlockPreviewIconController>
{
    private MapDataManager _mapDataManager;

    /// <summary>
    /// The group being collected for the current seed; cleared before each new seed.
    /// </summary>
    private List<TileSlot> _clusteringSlots = new List<TileSlot>();
    /// <summary>
    /// Slots already visited in this pass, keyed by name, so each slot joins at most one group.
    /// </summary>
    private Dictionary<string, TileSlot> _checkedSlots = new Dictionary<string,TileSlot>();
    /// <summary>
    /// Slots found next to a special block; it only lives for one adjacency pass.
    /// </summary>
    private List<TileSlot> _checkedSpecialBlocks = new List<TileSlot>();
    public void Check()
    {
        _mapDataManager = Singleton<MapDataManager>.Instance;
        CheckSpecialBlockPreview();
        CheckSpecialBlockAdjacency();
    }
    
    private void CheckSpecialBlockPreview()
    {
        _checkedSlots.Clear();
        List<TileSlot> allTiles = _mapDataManager._mapTileSlot1D;
        for (int i = 0; i < allTiles.Count; i++)
        {
            TileSlot slot = allTiles[i];
            // Empty slots and "0" holes never start a group, and a slot already claimed by an
            // earlier group is not seeded again.
            if (_checkedSlots.ContainsKey(slot.name) || slot.code == "0" || string.IsNullOrEmpty(slot.code))
                continue;

            _checkedSlots[slot.name] = slot;
            _clusteringSlots.Clear();
            checkTheSlot(slot);

            int count = _clusteringSlots.Count;
            // MathUtil.IsRange is called with the bands 5–6 and 7–9; larger groups are handled by
            // the next branch.
            if (MathUtil.IsRange(5, 6, count))
            {
                ChangeToPreviewBlock(GameDefine.ROCKET);
            }
            else if (MathUtil.IsRange(7, 9, count))
            {
                ChangeToPreviewBlock(GameDefine.TNT);
            }
            else if (count >= 10)
            {
                // Takes the second character of the group's code, so a group of 12 "b3" blocks
                // previews "u3".
                ChangeToPreviewBlock("u" + _clusteringSlots[0].code[1]);
            }
            else
            {
                // Groups below 5 reset their icons to "0", which clears previews left from an
                // earlier layout.
                ChangeToPreviewBlock("0");
            }
        }
    }
    
    /// <summary>
    /// Depth-first recursion over the six neighbours; a slot is marked visited before recursing, so
    /// a cycle of equal blocks ends instead of looping.
    /// </summary>
    private void checkTheSlot(TileSlot slot)
    {
        _clusteringSlots.Add(slot);
        _checkedSlots[slot.name] = slot;
        List<TileSlot> around = _mapDataManager.GetAroundSixSlots(slot.col, slot.row);
        for (int i = 0; i < around.Count; i++)
        {
            TileSlot aroundTile = around[i];
            if (_checkedSlots.ContainsKey(aroundTile.name))
                continue;
            if (aroundTile.code == slot.code)
            {
                checkTheSlot(aroundTile);
            }
        }
    }
    
    private void ChangeToPreviewBlock(string code)
    {
        for (int i = 0; i < _clusteringSlots.Count; i++)
        {
            TileSlot slot = _clusteringSlots[i];
            // Slots without a block are skipped.
            if (slot.IsEmpty() == false)
            {
                slot.getBlock().ChangePreviewIcon(code);
            }
        }
    }
    
    public void CheckSpecialBlockAdjacency()
    {
        EffectFactory effectFactory = Singleton<EffectFactory>.Instance;
        List<TileSlot> tiles = _mapDataManager._mapTileSlot1D;
        foreach (var slot in tiles)
        {
            Block block = slot.getBlock();
            if (block != null && block is SpecialBlock)
            {
                List<TileSlot> aroundTiles = _mapDataManager.GetAroundSixSlots(slot.col, slot.row);
                // Only neighbours not yet collected are taken; for adjacent specials A and B,
                // processing A collects B and processing B collects A, so both get the hint.
                List<TileSlot> aroundSpecialBlocks = aroundTiles.Where(t => t.getBlock() != null
                                                                            && t.getBlock() is SpecialBlock
                                                                            && _checkedSpecialBlocks.Contains(t) ==
                                                                            false).ToList();

                if (aroundTiles.Count > 0)
                {
                    foreach (var aroundTile in aroundSpecialBlocks)
                    {
                        _checkedSpecialBlocks.AddUnique(aroundTile);
                        aroundTile.AddAdjacencySpecialBlockEffect();
                    }
                }
            }
        }

        // Any slot not collected in this pass loses its hint, including specials whose special
        // neighbour has gone.
        foreach (var tile in tiles)
        {
            if (_checkedSpecialBlocks.Contains(tile) == false)
            {
                tile.RemoveAdjacencySpecialBlockEffect();
            }
        }

        _checkedSpecialBlocks.Clear();

    }
}
