/*
 * Drives using a hard item on the board. SelectItem, allowed only between turns, puts input into
 * ITEM mode and lifts every slot whose top block accepts the item onto the UI sorting layer. It
 * also moves the other canvases and shows the description. UseItem creates the item's controller
 * through HardItemFactory and listens for its result. A failure just allows another try. A success
 * reports the use, restores the layers, clears the selection and, unless the event carries a
 * parameter, starts the DROP flow. Cancel, reached by selecting the same item again, does the same
 * teardown without the flow step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HardItemManager : Singleton<HardItemManager> {
    [SerializeField]
    private InputController         inputController 	= null;
	[SerializeField]
	private UIIngameItemDescription	ItemDesc			= null;
	[SerializeField]
	private Image					ItemSpec			= null;
	[SerializeField]
	private Canvas[]				changeLayerTargets	= null;

    private UIHardItem              _selectedItem       = null;
    private HardItemController      _itemController     = null;
    /// <summary>
    /// Blocks a second UseItem while one use is waiting for its result; either result handler
    /// clears it.
    /// </summary>
    private bool                    _IsUsing            = false;
	/// <summary>
	/// Records exactly the slots whose layers were raised, so SetUseEnableBlocksReturn restores
	/// those and nothing else.
	/// </summary>
	protected List<TileSlot>        _layerChangedBlocks = new List<TileSlot>();

	public void		SelectItem( UIHardItem item )
    {
        if ( !TurnCompleteController.IS_TURN_COMPLETE ) return;

		// While an item is selected, picking a different item is ignored and picking the same one
		// cancels it.
		if (_selectedItem != null) {
			if (_selectedItem == item)
				this.Cancel ();
			return;
		}

		// inputController 의 상태를 ITEM 으로 변경
		inputController.ChangeState(INPUT_STATE.ITEM);

		// 아이템 선택 정보 갱신
		_selectedItem = item;

		SetUseEnableBlocks ();

		SetItemDesc();
    }



	protected virtual	void	SetUseEnableBlocks()
	{
		List<TileSlot> slots = MapDataManager.Instance.GetAllSlots ();
		foreach (TileSlot tileSlot in slots) {
			if (this.CheckUseEnable (tileSlot)) {
				Block	topBlock	= tileSlot.getBlock ();

				// On the UI layer the tile gets order 0, the block 2 and the cover 3, so the cover
				// draws above the block above the tile. Restoring puts them back at Tile 0, Block
				// 0 and Block 1.
				tileSlot.ChangeLayer( "UI", 0 );
				topBlock.ChangeLayer( "UI", 2 );
				topBlock.ShowIcon ();
				this._layerChangedBlocks.Add (tileSlot);

				Block cover	= tileSlot.GetCover();
				if ( cover != null )
					cover.ChangeLayer( "UI", 3 );
			}
		}
	}



	protected virtual	void		SetUseEnableBlocksReturn()
	{
		foreach (TileSlot tileSlot in _layerChangedBlocks) {
			tileSlot.ChangeLayer( "Tile", 0 );

			Block	topBlock	= tileSlot.getBlock ();
			// The item may have destroyed the block, so the slot can now be empty.
			if (topBlock != null) {
				topBlock.ChangeLayer( "Block", 0 );
				if ( topBlock is BlockTNT )
					topBlock.HideIcon ();
			}

			Block cover	= tileSlot.GetCover();
			if ( cover != null )
				cover.ChangeLayer( "Block", 1 );
		}

		this._layerChangedBlocks.Clear();
	}



	protected	bool	CheckUseEnable( TileSlot slot )
	{
		Block topBlock = slot.getBlock();
		if (topBlock != null) {
			BlockSpec	spec	= topBlock.GetSpecData();
			int[]		enables	= spec.AttackEnableHardItemList;
			// A slot qualifies only if it has a top block whose spec lists the selected item's
			// iid.
			if (Array.IndexOf (enables, this._selectedItem.iid) > -1) {
				return true;
			}
			
		}

		return	false;
	}



	private	void	Cancel()
    {
		// Passing any layer other than "Default" also hides the description panel.
		this.ChangeLayerOtherObject( "UI", 1 );
		this.SetUseEnableBlocksReturn ();

        // inputController 의 상태를 DEFAULT 로 변경
        inputController.ChangeState(INPUT_STATE.DEFAULT);

		this.OnUseComplete ();
    }



	public	void	Buy( int iid )
	{
		if ( this._selectedItem != null )	return;
		ItemShopPopup	popup	= PopupSingleton<ItemShopPopup>.Instance;
		popup.CurrentItem		= iid;
		popup.ShowPopup ();
	}



	protected	void	SetItemDesc()
	{
		this.ChangeLayerOtherObject( "Default", 1);
        ItemDesc.SetIID ( _selectedItem.iid );
    }

 

	private	void	ChangeLayerOtherObject( string layerName, int orderInLayer )
	{
		if ( layerName.Equals("Default") == true )
			ItemDesc.gameObject.SetActive( true );
		else
			ItemDesc.gameObject.SetActive( false );

		for ( int i = 0; i < this.changeLayerTargets.Length; i++ ) {
			Canvas target = this.changeLayerTargets[i];
			// The selected item's own canvas keeps its layer. This line reads _selectedItem, so
			// callers run this before OnUseComplete clears it.
			if ( target.gameObject == this._selectedItem.gameObject ) continue;

			target.sortingLayerName	= layerName;
			target.sortingOrder		= orderInLayer;
		}
	}



    public void		UseItem( TileSlot slot )
    {
		if ( _selectedItem != null && this._IsUsing == false ) {
			this._IsUsing = true;
			// The controller is created once and kept across failed attempts; OnUseComplete
			// detaches the listeners and destroys its object.
			if ( this._itemController == null ) {
				int	iid	= this._selectedItem.iid;
				this._itemController	= HardItemFactory.Instance.GetItem( iid );
				this._itemController.AddEventListener   ( HardItemController.ITEM_USE_FAIL, this.OnUseFail     );
				this._itemController.AddEventListener   ( HardItemController.ITEM_USE_SUCCESS, this.OnUseSuccess );
			}
			this._itemController.Use( slot );
        }
    }



	public	void	OnUseFail( string type, object param )
	{
		this._IsUsing	= false;
		DebugX.Log( "칠 수 없는 블럭" );
    }

    public	void	OnUseSuccess( string type, object param )
	{
		this._IsUsing	= false;

        // Usage is reported to the server only outside tutorial levels.
        if (!(_selectedItem.isTutorialLevel)){
            Singleton<NetworkManager>.Instance.ItemUse(_selectedItem.iid); //핫아이템 사용 통계처리
        }

		this.ChangeLayerOtherObject( "UI", 1);
		this.SetUseEnableBlocksReturn ();

		this.OnUseComplete ();

		// A non-null param ends here without starting the DROP step.
		if ( param != null ) return;
		this.NextLogic();
	}



	public	void	OnUseComplete()
	{
		this._IsUsing			= false;
        this._selectedItem      = null;
        if (this._itemController != null) {
			this._itemController.RemoveEventListener( HardItemController.ITEM_USE_FAIL, this.OnUseFail );
			this._itemController.RemoveEventListener( HardItemController.ITEM_USE_SUCCESS, this.OnUseSuccess );
			Destroy( this._itemController.gameObject );
		}
		inputController.ChangeState(INPUT_STATE.DEFAULT);
	}

	private	void	NextLogic()
	{
		GameManager.Instance.executeLogic(LOGIC_SEQUENCE.DROP, new ObserverData());
	}
}
