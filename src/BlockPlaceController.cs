/*
 * Builds the board once in Awake: one block spawner per column, then a staggered grid of tile
 * slots registered with MapDataManager. On each level start it reads the level's block string into
 * the slots, fills the "bcr" slots through the clustering controller, lays covers from a second
 * string, links each spawner to its column's top live slot, refreshes special-block previews and
 * marks each column's bottom slot. The order matters because later steps read the SLEEP states
 * that block placement sets. LevelFinish hands every slot's block back to the factory.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class BlockPlaceController : MonoBehaviour, IController
{
    [SerializeField] public BlockBoard blockBoard;
    [SerializeField] public GameObject tile_prefab;
    [SerializeField] public BlockSpecDB blockDB;
    [SerializeField] public GameObject blockSpawnerPrefab;
    [SerializeField] public ClusteringBlockPlaceController clusterController;

    [SerializeField] private BlockPreviewIconController _blockIconPreviewController;

    private MapDataManager _mapDataManager;
    /// <summary>
    /// Indexed by column, so ResetSpawner can look up a column's spawner with _blockSpawners[col].
    /// </summary>
    private List<BlockSpawner> _blockSpawners = new List<BlockSpawner>();

    /// <summary>
    /// Slots whose level entry is "bcr", keyed by slot name; filled by PlaceLoadBlocks and then
    /// handed to the clustering controller, which clears this same instance when it finishes.
    /// </summary>
    Dictionary<string, TileSlot> clusteringTargetSlots = new Dictionary<string, TileSlot>();

    /// <summary>
    /// Number of placed blocks per code, excluding "0"; the clustering controller receives this
    /// same dictionary and adds its own blocks to it.
    /// </summary>
    private Dictionary<string, int> _dicExtraBlock = new Dictionary<string, int>();

    // Use this for initialization
    void Awake()
    {
        PlaceBlockSpawner();
        placeTilesSlots();
    }

    private void PlaceBlockSpawner()
    {
        for (int col = 0; col < GameDefine.MAX_COL; col++)
        {
            var blockSpawner = Instantiate(blockSpawnerPrefab);
            blockSpawner.transform.SetParent(this.blockBoard.transform);
            // Each spawner shares its column's x with the slots below it and sits at a fixed local
            // height of 9.2.
            blockSpawner.transform.localPosition =
                new Vector2(col * GameDefine.TILE_COL_INTERVAL, 9.2f);
            _blockSpawners.Add(blockSpawner.GetComponent<BlockSpawner>());
        }
    }

    //타일을 넣어준다.
    void placeTilesSlots()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        for (int col = 0; col < GameDefine.MAX_COL; col++)
        {
            for (int row = 0; row < GameDefine.MAX_ROW; row++)
            {
                float x_pos = col * GameDefine.TILE_COL_INTERVAL;
                // With the shift below, column 1 row 1 lands at y = TILE_ROW_INTERVAL -
                // TILE_ROW_HALF_INTERVAL, half a row lower than column 0 row 1.
                float y_pos = row * GameDefine.TILE_ROW_INTERVAL;

                //홀수(1, 3, 5)
                if (col % 2 == 1)
                {
                    //1, 3, 5 ... 이면 한칸씩 아래로 내려온다.
                    y_pos -= GameDefine.TILE_ROW_HALF_INTERVAL;

                    //첫 번째는 그리지 않는다.
                    if (row == 0) continue;
                }

                GameObject tile = Instantiate(tile_prefab);
                TileSlot slot = tile.GetComponent<TileSlot>();
                // setCoordi also names the slot "col_row", the key that the slot dictionaries and
                // the cover entries use.
                slot.setCoordi(new Coordi { col = col, row = row });
                tile.transform.SetParent(this.blockBoard.transform);
                tile.transform.localPosition = new Vector2(x_pos, y_pos);
                // MapDataManager owns the lookup from (col, row) to slot that every later pass
                // relies on.
                mapDataManager.addTileSlot(slot);
            }
        }
    }

    public void Init()
    {
    }

    /// <summary>
    /// Caches MapDataManager first because the steps below use _mapDataManager; ResetSpawner and
    /// CheckBottomSlot run after block placement because they depend on the SLEEP states it sets.
    /// </summary>
    public void LevelStart()
    {
        _mapDataManager = Singleton<MapDataManager>.Instance;
        PlaceLoadBlocks();
        PlaceClusteringBlocks();
        PlaceLoadedBlockCover();
        ResetSpawner();
        CheckSpecialBlockPreview();
        CheckBottomSlot();
        SaveToPoolExtraBlocks();
    }

    private void CheckSpecialBlockPreview()
    {
        _blockIconPreviewController.Check();
    }

    private void PlaceLoadBlocks()
    {
        clusteringTargetSlots.Clear();
        _dicExtraBlock.Clear();
        // The jack-in-the-box count restarts at 0 and is rebuilt from this level's entries.
        _mapDataManager.JackBoxCount = 0;
        int count = 0;
        string blockStream = Singleton<IngameDataStorage>.Instance.loadedLevelData.block_data;
        // One '/'-separated entry per created slot, consumed column by column with rows rising.
        string[] separatedBlockStream = blockStream.Split('/');
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        for (int col = 0; col < GameDefine.MAX_COL; col++)
        {
            for (int row = 0; row < GameDefine.MAX_ROW; row++)
            {
                TileSlot slot = mapDataManager.getTileSlot(col, row);

                // count advances only for slots that exist, so odd columns, which have no row 0
                // slot, take no entry for that position; entry 0 is column 0 row 0, and column 1's
                // first entry belongs to its row 1.
                if (slot != null)
                {
                    // Cleared for every slot so flags from a previous level do not survive;
                    // CheckBottomSlot sets them again afterwards.
                    slot.isBottom = false;
                    string code = separatedBlockStream[count];
                    // An empty entry leaves the slot without a block and its state unchanged, but
                    // still uses up one index.
                    if (!string.IsNullOrEmpty(code))
                    {
                        if (code.Equals("bla"))
                        {
                            // A "bla" slot gets no block and stays LOCK; DropController's
                            // completion check returns early while any slot is LOCK.
                            slot.Lock();
                            count++;
                            continue;
                        }
                        else if (code.Equals("bcr"))
                        {
                            // No block yet; PlaceClusteringBlocks fills these slots after every
                            // entry has been read.
                            clusteringTargetSlots[slot.name] = slot;
                            count++;
                            continue;
                        }

                        if (code == GameDefine.BLOCK_JACK_IN_THE_BOX)
                        {
                            _mapDataManager.JackBoxCount++;
                        }

                        Block block = null;
                        if (code.Equals(GameDefine.BLOCK_RANDOM))
                        {
                            block = Singleton<BlockFactory>.Instance.GetRandomBlock();
                        }
                        else
                        {
                            block = Singleton<BlockFactory>.Instance.GetBlockOnLevelStart(code);
                        }

                        // A block with code "0" puts the slot to SLEEP and deactivates it; any
                        // other code opens it.
                        slot.connectBlockOnLevelStart(block);
                        block.transform.SetParent(slot.transform);
                        block.transform.localPosition = Vector2.zero;
                        // "0" blocks mark holes in the board, so they are not counted.
                        if (block.code != "0")
                        {
                            AddExtraBlock(block.code);
                        }
                    }

                    count++;
                }
            }
        }
    }

    /// <summary>
    /// A missing key starts at 0 and is then incremented, so two "b1" blocks leave b1 = 2.
    /// </summary>
    void AddExtraBlock(string code)
    {
        if (_dicExtraBlock.ContainsKey(code) == false)
        {
            _dicExtraBlock[code] = 0;
        }

        _dicExtraBlock[code]++;
    }

    void PlaceClusteringBlocks()
    {
        // Both dictionaries go by reference: placed clustering blocks are added to _dicExtraBlock,
        // and clusteringTargetSlots is emptied afterwards.
        clusterController.SetClustering(clusteringTargetSlots, _dicExtraBlock);
    }

    /// <summary>
    /// Each cover entry is "col_row_code"; entries without a code, such as empty ones, are
    /// skipped.
    /// </summary>
    void PlaceLoadedBlockCover()
    {
        string blockCoverStream = Singleton<IngameDataStorage>.Instance.loadedLevelData.block_cover_data;
        string[] separatedBlockCoverStream = blockCoverStream.Split('/');
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;

        foreach (var s in separatedBlockCoverStream)
        {
            var split = s.Split('_');
            if (split.Length > 2)
            {
                // An entry such as "3_4_code" covers slot 3_4 with GetBlock("code"); parts after
                // the third are ignored, and int.Parse throws on non-numeric coordinates.
                int col = int.Parse(split[0]);
                int row = int.Parse(split[1]);
                string code = split[2];

                Block block = Singleton<BlockFactory>.Instance.GetBlock(code);

                TileSlot slot = mapDataManager.getTileSlot(col, row);
                block.transform.SetParent(slot.transform);
                block.transform.localPosition = Vector2.zero;
                slot.connectBlockCover(block);
            }
        }
    }

    private void ResetSpawner()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        for (int col = 0; col < GameDefine.MAX_COL; col++)
        {
            // Scans from the top row down, so the first slot that is not SLEEP is the column's
            // highest live slot.
            for (int row = GameDefine.MAX_ROW - 1; row >= 0; row--)
            {
                TileSlot slot = mapDataManager.getTileSlot(col, row);
                if (slot != null && slot.currentState != TILE_SLOT_STATE.SLEEP)
                {
                    // Refills for this column then enter at that top live slot.
                    this._blockSpawners[col].ConnectSlot(slot);
                    break;
                }
            }
        }
    }

    void placeBlocks()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        BlockFactory blockFactory = Singleton<BlockFactory>.Instance;

        for (int col = 0; col < GameDefine.MAX_COL; col++)
        {
            for (int row = 0; row < GameDefine.MAX_ROW; row++)
            {
                if (col % 2 == 1 && row == 0) continue;
                // The integer Random.Range excludes its upper bound, so codes run from "b1" to
                // "b6".
                string code = "b" + Random.Range(1, 7);
                Block block = blockFactory.GetBlock(code);

                TileSlot slot = mapDataManager.getTileSlot(col, row);
                block.transform.SetParent(slot.transform);
                block.transform.localPosition = Vector2.zero;
                slot.connectBlock(block);
            }
        }
    }

    public void CheckBottomSlot()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        for (int col = 0; col < GameDefine.MAX_COL; col++)
        {
            // Scans upward, so the first slot that is not SLEEP is the column's lowest live slot.
            for (int row = 0; row < GameDefine.MAX_ROW; row++)
            {
                TileSlot slot = mapDataManager.getTileSlot(col, row);
                if (slot != null && slot.currentState != TILE_SLOT_STATE.SLEEP)
                {
                    slot.isBottom = true;
                    break;
                }
            }
        }
    }

    void SaveToPoolExtraBlocks()
    {
    }

    public void LevelFinish()
    {
        // Uses the MapDataManager cached in LevelStart, so LevelStart must have run first.
        List<TileSlot> tiles = _mapDataManager._mapTileSlot1D;

        foreach (var tile in tiles)
        {
            tile.DestroyBlock();
        }   
    }
}
