/*
 * Holds the board's tile slots, which addTileSlot registers into both a flat list and a
 * column-then-row dictionary, and answers lookups on them. The board is a hex grid of offset
 * columns: IsInBoard drops row 0 of odd columns, and GetAroundSixSlots picks neighbours by column
 * parity. It also holds the drop tables and summed drop percentage that LevelDataParser fills, and
 * locks or unlocks slots in NORMAL state in bulk.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

/**
     * MapDataParser 에서 생성된 TileSlot들을 리스트와 Dictionary 로 관리함 
     */
public class MapDataManager : Singleton<MapDataManager> {
    /**
     * 리스트형태로 slot을 관리 
     */
    public List<TileSlot> _mapTileSlot1D = new List<TileSlot>();

    /**
     * 좌표기반 Slot과 Block을 관리할 Dictionary
     */
    private Dictionary<int, Dictionary<int, TileSlot>> _mapTileSlotDictionary = new Dictionary<int, Dictionary<int, TileSlot>>();

    public int dropGeneralBlockTotalPercent;
    public int JackBoxCount;

    public Dictionary<int, List<BlockCodeAndCount>> dicDropRate = new Dictionary<int, List<BlockCodeAndCount>>();
    public List<BlockCodeAndCount> allDropBlockCodeAndCount = new List<BlockCodeAndCount>();
    public List<string> allDropBlocks = new List<string>();
    
    public Dictionary<int, List<string>> dicDefaultDropBlocks = new Dictionary<int, List<string>>();

    public List<TileSlot> GetAllSlots(){
        return _mapTileSlot1D;
    }

    /// <summary>
    /// Collects occupied, non-sleeping slots whose block is a GeneralBlock, into a new list on each
    /// call.
    /// </summary>
    public List<TileSlot> GetAllGeneralBlockTiles(){
        List<TileSlot> emptyTiles = new List<TileSlot>();

        foreach(TileSlot tile in _mapTileSlot1D){
            if(tile.currentState == TILE_SLOT_STATE.SLEEP){
                continue;
            }
            
            var block = tile.getBlock();
            if(!tile.IsEmpty() && block is GeneralBlock){
                emptyTiles.Add(tile);
            }
        }
        return emptyTiles;
    }

    /**
     * 각 슬롯을 _mapTileSlotDictionary 에 넣어줄 때 사용함 
     */
	public void addTileSlot(TileSlot tileSlot){
        if(!_mapTileSlotDictionary.ContainsKey(tileSlot.col)){
            _mapTileSlotDictionary[tileSlot.col] = new Dictionary<int, TileSlot>();
        }
        // Registering the same col and row twice replaces the dictionary entry but leaves both
        // slots in the flat list.
        _mapTileSlotDictionary[tileSlot.col][tileSlot.row] = tileSlot;
        _mapTileSlot1D.Add(tileSlot);
    }

    /**
     * 해당 slot의 위치(col, row) 값을 이용해서 slot을 반환해 줌  
     */
    public TileSlot getTileSlot(int col, int row){
        // If a column is registered but lacks an on-board row, the inner indexer throws
        // KeyNotFoundException, so every on-board cell of a column must be added.
        if(IsInBoard(col, row) && _mapTileSlotDictionary.ContainsKey(col)){
            return _mapTileSlotDictionary[col][row];
        }

        return null;
    }

    /// <summary>
    /// Get the slot's around slots
    /// </summary>
    public List<TileSlot> GetAroundSixSlots(int col, int row)
    {
        // For an even col the neighbours are (col-1,row), (col-1,row+1), (col,row-1), (col,row+1),
        // (col+1,row) and (col+1,row+1). Odd columns use rows row-1 and row for the side columns.
        // Example: (2,3) gives (1,3), (1,4), (2,2), (2,4), (3,3) and (3,4). Off-board cells are
        // left out, so edge slots get fewer than six.
        if(col % 2 == 0){
            return aroundSlotsEvenCol(col, row);
        }
        return aroundSlotsOddCol(col, row);
    }

    private List<TileSlot> aroundSlotsOddCol(int col, int row){
        var mapManager = Singleton<MapDataManager>.Instance;

        TileSlot tileSlot;

        List<TileSlot> getSlots = new List<TileSlot>(6);
        
        // 홀수 col 인 경우 주변 col(-1,+1), row(-1, +1) 만큼 slot을 구함         
        for(int i = -1; i <= +1; i++){
            for(int k = -1; k <= +1; k++){
                if(i == -1 && k == 1){
                    continue;
                }

                if(i == +1 && k == 1){
                    continue;
                }

                if(i == 0 && k == 0 ){
                    continue;  
                }

                int targetCol = col + i;
                int targetRow = row + k;

                // Only the position is checked here; if the column was never registered,
                // getTileSlot returns null and that null is added as is.
                if(IsInBoard(targetCol, targetRow)){
                    tileSlot = mapManager.getTileSlot(targetCol, targetRow);
                    getSlots.Add(tileSlot);
                }
            }
        }

        return getSlots;
    }

    private List<TileSlot> aroundSlotsEvenCol(int col, int row){
        var mapManager = Singleton<MapDataManager>.Instance;

        TileSlot tileSlot;

        List<TileSlot> getSlots = new List<TileSlot>(6);
        
        // 짝수 col 인 경우 주변 col(-1,+1), row(-1, -1) 만큼 slot을 구함 
        for(int i = -1; i <= +1; i++){
            for(int k = -1; k <= +1; k++){
                if(i == -1 && k == -1){
                    continue;
                }

                if(i == +1 && k == -1){
                    continue;
                }

                if(i == 0 && k == 0 ){
                    continue;  
                }

                int targetCol = col + i;
                int targetRow = row + k;

                if(IsInBoard(targetCol, targetRow)){
                    tileSlot = mapManager.getTileSlot(targetCol, targetRow);
                    getSlots.Add(tileSlot);
                }
            }
        }

        return getSlots;
    }

    /**
     * 모든 slot의 상태를 LOCK 상태로 바꿈 
     */
    public void AllSlotLock(){
        for(int i = 0; i < _mapTileSlot1D.Count; i++){
            TileSlot tileSlot = _mapTileSlot1D[i];
            // Slots in any other state, such as SLEEP, are left unchanged.
            if(tileSlot.currentState == TILE_SLOT_STATE.NORMAL){
                tileSlot.Lock();
            }
        }
    }

    /**
     * 모든 slot의 상태를 UNLOCK 상태로 바꿈 
     */
    public void AllSlotUnLock(){
        for(int i = 0; i < _mapTileSlot1D.Count; i++){
            TileSlot tileSlot = _mapTileSlot1D[i];
            if(tileSlot.currentState == TILE_SLOT_STATE.NORMAL){
                tileSlot.UnLock();
            }
        }
    }

    /**
     * 해당 code의 block이 GeneralBlock인지 검사해서 bool타입으로 반환함 
     */
	public static bool IsGeneralBlockCode(string code) {
        // Exact, case-sensitive match on b1 to b7; null or any other code gives false.
        var availableBlockArr = new[] { "b1", "b2", "b3", "b4", "b5", "b6", "b7" };
        var index = Array.IndexOf (availableBlockArr, code);
		return index > -1;
    }

    /**
     * 위치(col, row)가 유효한 위치인지 검사해서 bool타입으로 반환함 
     */
    public static bool IsInBoard(int col, int row){
        // Odd columns have no row 0, so (1,0) is off board while (0,0) and (1,1) pass this check.
        // The upper bounds below are exclusive.
        if(col % 2 == 1 && row == 0){
            return false;
        }

        if(col < 0 || row < 0 || col >= GameDefine.MAX_COL || row >= GameDefine.MAX_ROW){
            return false;
        }
        return true;
    }
}
