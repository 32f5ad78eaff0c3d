/*
 * Drives one in-game hard-item button identified by _iid. LevelStart must run first, because it
 * loads the item's spec and owned-count records from IngameDataStorage that the other methods
 * read. It then picks LOCK or USE from the player's level or the tutorial check, and subscribes to
 * count changes. Each count change switches the button between showing the count (USE) and a plus
 * icon (BUY). SelectItem, when input allows, asks HardItemManager either to buy the item or to
 * select this button, then dispatches SELECT to listeners such as the tutorial.
 */
using DG.Tweening;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public enum INGAME_HARD_ITEM_UI_STATE
{
	LOCK,
	UNLOCK,
	BUY,
	USE,
	ACTIVATED,
}

public class UIHardItem : EventDispatcher
{
	[SerializeField] int _iid;

	#region 게임레벨이 낮을 때 (언락레벨이 높을 때)

	[Header("LOCK")]
	[SerializeField] GameObject lockCoverObject;
	[SerializeField] Text txtUnLockLevel;
	#endregion

	#region 해금 된 상태에서 갯수 확인
	[Header("Item Count")]
	[SerializeField] GameObject countObject;
	[SerializeField] Text txtCount;

	[SerializeField] Image iconPlus;
	[SerializeField] Button button;
	#endregion

	protected	ItemList_Json			_itemSpecData;
	protected	MyItem_Json				_myItemData;
	protected 	INGAME_HARD_ITEM_UI_STATE _currentState;

	public bool isTutorialLevel;

	public int iid
	{
		get { return _iid; }
	}


	public void LevelStart()
	{
		SetItemData();
		SetUnLockLevel();
		AddItemCountObserver();
	}

	protected virtual void SetItemData()
	{
		// Both lookups use the dictionary indexer, so an iid missing from either table throws
		// KeyNotFoundException.
		_itemSpecData = Singleton<IngameDataStorage>.Instance.dicHardItemSpecDatas[iid];
		_myItemData = Singleton<IngameDataStorage>.Instance.dicMyItemSpecDatas[iid];
	}

	void SetUnLockLevel()
	{
		lockCoverObject.SetActive(false);

		// Tutorial items are usable right away, with both the count and the plus icon hidden.
		if(IsTutorialLevel())
		{
			lockCoverObject.SetActive(false);
			txtCount.gameObject.SetActive(false);
			iconPlus.gameObject.SetActive(false);
			_currentState = INGAME_HARD_ITEM_UI_STATE.USE;
			isTutorialLevel = true;
			return;
		}
		isTutorialLevel = false;
		int myLevel = Singleton<NetworkManager>.Instance.userInfo.game_level;
		// Example: game_level 12 with unlock_level 13 gives LOCK and shows "Lv. 13".
		if(myLevel >= _itemSpecData.unlock_level)
		{
			lockCoverObject.SetActive(false);
			_currentState = INGAME_HARD_ITEM_UI_STATE.USE;
		}
		else
		{
			_currentState = INGAME_HARD_ITEM_UI_STATE.LOCK;
			
			lockCoverObject.SetActive(true);
			txtUnLockLevel.text = "Lv. " + _itemSpecData.unlock_level.ToString();
		}
		
	}
	void AddItemCountObserver()
	{
		// The emitted count is ignored, since UpdateCount reads item_cnt directly; AddTo ends the
		// subscription together with this component.
		_myItemData.updateCount.Subscribe(count => {

			UpdateCount();

		}).AddTo(this);
	}
	public void UpdateCount()
	{
		if(_currentState == INGAME_HARD_ITEM_UI_STATE.LOCK || isTutorialLevel)
		{
			countObject.SetActive(false);
			return;
		}

		// A negative count is clamped to 0, and owning none switches the button to BUY.
		if(_myItemData.item_cnt <= 0)
		{
			_myItemData.item_cnt = 0;
			txtCount.gameObject.SetActive(false);
			iconPlus.gameObject.SetActive(true);
			_currentState = INGAME_HARD_ITEM_UI_STATE.BUY;
		}
		else
		{
			txtCount.gameObject.SetActive(true);
			iconPlus.gameObject.SetActive(false);
			txtCount.text = _myItemData.item_cnt.ToString();

			_currentState = INGAME_HARD_ITEM_UI_STATE.USE;
		}
	}

	bool IsTutorialLevel()
	{
		int myLevel = Singleton<NetworkManager>.Instance.userInfo.game_level;
		var tList = Singleton<NetworkManager>.Instance.tutorialList;
		int loadLevel = Singleton<IngameDataStorage>.Instance.loadedLevelData.gid;

		// Only a location-0 tutorial step for the loaded level, which must also equal the player's
		// level, qualifies, and then only if this item unlocks at that level.
		var info = tList.Where(t => (myLevel == t.gid) && (t.gid == loadLevel) && t.location == 0)
						.OrderBy(t => t.order);

		if(info.Count() > 0)
		{
			var lList = Singleton<NetworkManager>.Instance.itemList;

			var data = lList.Where(item => (item.unlock_level == myLevel) && (item.iid == iid));

			return data.Count() > 0;
		}

		return false;
	}
	public void SelectItem()
	{
		if(CanSelect())
		{
			if(_currentState == INGAME_HARD_ITEM_UI_STATE.BUY)
			{
				Singleton<HardItemManager>.Instance.Buy(_iid);
			}
			else if(_currentState == INGAME_HARD_ITEM_UI_STATE.USE)
			{
				Singleton<HardItemManager>.Instance.SelectItem(this);
			}

			// SELECT is dispatched even when the state is neither BUY nor USE, as long as
			// CanSelect passes.
			DispatchEvent(SELECT);
		}
		
	}

	bool CanSelect()
	{
		InputController inputCon = Singleton<GameManager>.Instance.getController<InputController>();

		if(_currentState == INGAME_HARD_ITEM_UI_STATE.LOCK
			|| inputCon.CurrentState == INPUT_STATE.FINALE)
		{
			return false;
		}


		if(TurnCompleteController.IS_TURN_COMPLETE == false
			|| inputCon.CurrentState == INPUT_STATE.NONE)
		{
			return false;
		}

		return true;
	}


	
}
