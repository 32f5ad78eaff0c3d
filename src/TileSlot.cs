/*
 * One board cell: it holds a main block and optionally a cover, knows its grid coordinate and
 * state (OPEN, LOCK or SLEEP), and pulls its block down into the first non-sleeping slot below
 * whenever that slot is empty and open. Gravity runs in Update per slot, so blocks fall one step
 * at a time while DropController's static lock is open and the level is not finished. It also
 * relays damage and item hits to its block, manages a single adjacency hint effect, and supports
 * locks that UniRx timers lift later.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class TileSlot : MonoBehaviour
{

    public int col
    {
        get { return _col; }
    }

    public int row
    {
        get { return _row; }
    }

    public string code
    {
        get

        {
            // An empty string means no block; a "0" block is a hole, and both are treated as
            // non-matchable by the preview pass.
            if (_connectedBlock == null) return string.Empty;
            return _connectedBlock.code;
        }
    }

    [SerializeField] private Block _connectedBlock;

    [SerializeField] private SpriteRenderer damgeBoarder;

    [SerializeField] public SpriteRenderer innterTile;

    private Block _connectedBlockCover;

    public bool IsEmpty()
    {
        return _connectedBlock == null;
    }

    /// <summary>
    /// Stay -1 until setCoordi is called.
    /// </summary>
    private int _col = -1;
    private int _row = -1;
    /// <summary>
    /// SLEEP marks a hole set from a "0" block, LOCK blocks incoming drops and DropController's
    /// completion, and OPEN accepts blocks.
    /// </summary>
    public TILE_SLOT_STATE currentState = TILE_SLOT_STATE.OPEN;

    private MapDataManager _mapDataManager;
    public bool isBottom = false;

    /// <summary>
    /// At most one pooled hint effect per slot; null means none is shown.
    /// </summary>
    private Transform _AdjacencySpecialBlockEffect;
    
    public bool IsSleep
    {
        get
        {
            return currentState == TILE_SLOT_STATE.SLEEP;
        }
    }

    /// <summary>
    /// The pending unlock timer, kept so a newer timed lock can cancel the older one.
    /// </summary>
    private IDisposable _disposable;

    // Use this for initialization
    private void Start()
    {
        _mapDataManager = Singleton<MapDataManager>.Instance;
    }

    public void ChangeLayer(string layerName, int order)
    {
        var renderer = GetComponent<SpriteRenderer>();
        renderer.sortingLayerName = layerName;
        renderer.sortingOrder = order;
        innterTile.sortingLayerName = layerName;
        // The inner tile draws one order above the frame on the same layer.
        innterTile.sortingOrder = order + 1;
    }


    private void OnDamageByRocket()
    {
        List<TileSlot> slots = Singleton<MapDataManager>.Instance.GetAllSlots();
        foreach (var slot in slots)
        {
            Block block = slot.getBlock();
            if (block != null)
            {
                // Damages every idle block within 0.4 world units of this slot, which normally
                // means only the block sitting on it.
                float d = Vector2.Distance(block.transform.position, transform.position);
                if (d < 0.4f && block.currentState == BLOCK_STATE.IDLE)
                {
                    slot.OnDamageBy(GameDefine.ROCKET);
                }
            }
        }
        
        RemoveAdjacencySpecialBlockEffect();
    }

    public void AddAdjacencySpecialBlockEffect()
    {
        // Does nothing when an effect already exists, so repeated calls never stack effects.
        if (_AdjacencySpecialBlockEffect == null)
        {
            Transform effect = Singleton<EffectFactory>.Instance.GetEffectByName("FX_BlockSPHint");
            effect.SetParent(this.transform);
            effect.localPosition = Vector2.zero;
            _AdjacencySpecialBlockEffect = effect;
        }
    }

    public void RemoveAdjacencySpecialBlockEffect()
    {
        if (_AdjacencySpecialBlockEffect != null)
        {
            // Returns the effect to the factory pool rather than destroying it.
            Singleton<EffectFactory>.Instance.ReturnEffect(_AdjacencySpecialBlockEffect.gameObject);
            _AdjacencySpecialBlockEffect = null;
        }
    }

    public bool HasAdjacencySpecialBlockEffect()
    {
        if (_AdjacencySpecialBlockEffect != null)
        {
            return true;
        }

        return false;
    }

    public void Lock()
    {
        currentState = TILE_SLOT_STATE.LOCK;
    }

    public void UnLock()
    {
        currentState = TILE_SLOT_STATE.OPEN;
    }

    private void LockByTime(float duration)
    {
        Lock();
        // Cancels the previous timer so an earlier, shorter lock cannot unlock the slot before the
        // latest duration ends.
        if (_disposable != null)
        {
            _disposable.Dispose();
        }

        _disposable = Observable.Timer(TimeSpan.FromSeconds(duration))
            .Subscribe(__ => { UnLock(); });
    }

    private Block _lastBlock;

    public void DropBlock(TileSlot destSlot)
    {
        // Keeps the last dropped block, then detaches it from this slot after starting its drop.
        _lastBlock = _connectedBlock;
        _connectedBlock.Drop(destSlot);
        disconnectBlock();
    }

    public void setCoordi(Coordi coordi)
    {
        _col = coordi.col;
        _row = coordi.row;
        // Names such as "2_5" serve as dictionary keys in the clustering and preview passes.
        name = _col + "_" + _row;
    }

    public Block getBlock()
    {
        return _connectedBlock;
    }

    public Block GetCover()
    {
        return _connectedBlockCover;
    }

    public void OnMatching()
    {
        // A zero-length lock keeps the slot LOCK until the timer fires, which holds
        // DropController's completion check for that span.
        LockByTime(0);
        _connectedBlock.OnMatching();
    }

    public void OnDamageBy(string code)
    {
        if (_connectedBlock != null)
        {
            _connectedBlock.OnDamageBy(code);
        }

        RemoveAdjacencySpecialBlockEffect();
    }

    public void OnDamgeByItem(HardItemController itemController)
    {
        if (_connectedBlock != null && currentState != TILE_SLOT_STATE.SLEEP)
        {
            _connectedBlock.OnDamgeByItem(itemController);
            // A dart hit keeps the slot locked for 0.6 seconds.
            if (itemController is HardItemDartController)
            {
                LockByTime(0.6f);
            }
        }
    }

    public void connectBlockOnLevelStart(Block block)
    {
        if (block.code == "0")
        {
            // Deactivating the object also stops Unity from calling this slot's Update, so holes
            // never run gravity.
            gameObject.SetActive(false);
            currentState = TILE_SLOT_STATE.SLEEP;
        }
        else
        {
            currentState = TILE_SLOT_STATE.OPEN;
        }

        connectBlock(block);
    }

    public void connectBlock(Block block)
    {
        _connectedBlock = block;
        // Links both ways: the slot holds the block and the block is told its slot.
        block.ConnectSlot(this);
    }

    public void connectBlockCover(Block block)
    {
        _connectedBlockCover = block;
        block.ConnectSlot(this);
    }

    public void disconnectBlock()
    {
        if (_connectedBlock != null)
        {
            _connectedBlock.DisConnectSlot();
            _connectedBlock = null;
        }
    }

    public void disConnectBlockCover()
    {
        if (_connectedBlockCover != null)
        {
            _connectedBlockCover.DisConnectSlot();
            _connectedBlockCover = null;
        }
    }

    private void Update()
    {
        if (LevelResultChecker.level_finish)
            return;
        if (DropController.DROP_LOCK)
            return;
        // SLEEP slots, empty slots, blocks whose spec disallows dropping, and paused blocks stay
        // put.
        if (currentState == TILE_SLOT_STATE.SLEEP || _connectedBlock == null)
            return;
        if (_connectedBlock.IsDropEnableFromSpecData == false)
            return;
        if(_connectedBlock.IsDropPause)
            return;
        
        // Lower row numbers are lower on the board, so falling means decreasing row.
        int targetRow = row - 1;
        TileSlot dstTile = _mapDataManager.getTileSlot(col, targetRow);
        // Sleeping holes are skipped, so with row 4 asleep a block at row 5 targets row 3 in the
        // same column.
        while (dstTile != null && dstTile.currentState == TILE_SLOT_STATE.SLEEP && MapDataManager.IsInBoard(col, targetRow))
        {
            targetRow = targetRow - 1;
            dstTile = _mapDataManager.getTileSlot(col, targetRow);
        }
        // The block moves only when the target exists, is empty and is OPEN, so LOCK slots act
        // like a floor.
        if (IsEmpty() == false && dstTile != null && dstTile.IsEmpty() && dstTile.currentState == TILE_SLOT_STATE.OPEN)
        {
            // Captured before DropBlock, which clears _connectedBlock; connecting after the
            // disconnect leaves the block linked only to the destination.
            var result = getBlock();

            DropBlock(dstTile);
            dstTile.connectBlock(result);
        }
    }

    public void ShowDamageBorder()
    {
        damgeBoarder.enabled = true;
    }

    public void HideDamageBorder()
    {
        damgeBoarder.enabled = false;
    }

    public void HideBlock()
    {
        if (_connectedBlock != null)
        {
            _connectedBlock.HideIcon();
        }
    }

    public void DestroyBlock()
    {
        if (_connectedBlock != null)
        {
            // Returns the block to the factory pool; any cover is left attached.
            Singleton<BlockFactory>.Instance.ReturnBlock(_connectedBlock);
            _connectedBlock = null;
        }
    }
}
