/*
 * Presents one tutorial step from a TutorialInfo_Json. Show waits start_delay seconds, returns the
 * previous step's raised blocks and disables every non-sleeping tile collider. It then sets the
 * character, text frame, finger, arrows and PopUp-layer target blocks. SetTutorialMode picks how
 * the step ends: selecting the matching hard item, any mouse press, or touching listed tiles whose
 * colliders return after five frames; the item and press paths call
 * TutorialManager.CheckNextTutorial. Tile positions arrive as strings parsed by GetTiles, and
 * FinishTutorial clears the hard-item flag and gives touch back to the tiles.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using UnityEngine.EventSystems;


public class UITutorial : EventDispatcher
{
	[SerializeField] GameObject descFrame;
    [SerializeField] GameObject finger;
    [SerializeField] Text txtDesc;
    [SerializeField] GameObject[] Arrows;
    [SerializeField] GameObject AnyTouchText;
    [SerializeField] UIHardItem[] uiHardItems;

    [SerializeField] GameObject[] characters;
    [SerializeField] Text txtChaName;

    List<TileSlot> _arrowTiles = new List<TileSlot>();
    List<Block> _targetBlocks = new List<Block>();
    List<Block> _targetBlockCover = new List<Block>();

    TutorialInfo_Json tData;
    IDisposable _anyTouchObserver;

    bool _IsHardItemTutorial;

    void Awake()
    {
    	gameObject.SetActive(false);
    	finger.SetActive(false);
    }


    public void Show(TutorialInfo_Json tData)
    {

    	finger.SetActive(false);
    	// With a positive delay the panel stays hidden until the timer fires.
    	if(tData.start_delay > 0)
    	{
    		gameObject.SetActive(false);
    	}


    	Observable.Timer(System.TimeSpan.FromSeconds(tData.start_delay))
		.Subscribe(_ => {
			// Stored only when the timer fires, so every setter below reads this step.
			this.tData = tData;
			//튜토리얼 레이어
			gameObject.SetActive(true);
			Singleton<LocaleManager>.Instance.SetString(txtDesc, tData.text_key);
			// Runs first so the previous step's blocks drop back before new ones are raised.
			CompleteOneStopTutorial();

			AllTileTouchBlockingControl(false);
			SetCharacter();
			SetDescFramePos();
			SetFingerPos();
			SetArrow();
			SetTutorialMode();
			TargetBlocksLayerChange();
		});
    }

    Dictionary<int, string> characterNameGlobalKeys 
		= new Dictionary<int, string>(){
			{0 , "Common_Character_Name_Donna"},
			{1 , "Common_Character_Name_Joyce"},
			{2 , "Common_Character_Name_Ryan"},
			{3 , "Common_Character_Name_Gray"},
		};

    void SetCharacter()
    {
    	// character_index must be valid for characters and be one of the keys 0 to 3 in
    	// characterNameGlobalKeys.
    	int cIdx = tData.character_index;
    	for (int i = 0; i < characters.Length; i++)
    	{
    		characters[i].SetActive(false);
    	}

    	characters[cIdx].SetActive(true);
    	Singleton<LocaleManager>.Instance.SetString(txtChaName, characterNameGlobalKeys[cIdx]);
    }

    void SetDescFramePos()
    {
    	var tf = descFrame.GetComponent<RectTransform>().anchoredPosition;

    	// text_location 0 puts the frame at y 423, and any other value puts it at -555.
    	if(tData.text_location == 0)
		{
			tf.y = 423;
			descFrame.GetComponent<RectTransform>().anchoredPosition = tf;
		}
		else
		{
			tf.y = -555;
			descFrame.GetComponent<RectTransform>().anchoredPosition = tf;
		}
    }


    void SetTutorialMode()
    {
    	AnyTouchText.SetActive(false);
		//이번 레벨에서 튜토리얼+아이템 선택이 있는가?
		if(CheckHardItemSelectTutorial(tData.gid))
		{
			SetIngameItemTutorial();
		}
    	//ANY TOUCH
		else if(tData.is_action == 0)
		{
			AnyTouchText.SetActive(true);
			_anyTouchObserver = Observable.EveryUpdate().Subscribe(_ => 
			{
				if(Input.GetMouseButtonDown(0))
				{
					// Disposed on the first press so CheckNextTutorial runs only once.
					_anyTouchObserver.Dispose();

					CheckNextTutorial();
				}
				
			});

		}
		else
		{
			// Only tiles listed in touch_position get their colliders back.
			Observable.TimerFrame(5)
			.Subscribe(_ => {
				SetTouchTiles();
			});
		}
    }

    bool CheckHardItemSelectTutorial(int gid)
    {

		// The flag stays true until FinishTutorial and keeps ReturnFloatTilesAndBlocks from
		// lowering blocks.
		if(IsHardItemTutorial() && tData.order == 1)
		{
			_IsHardItemTutorial = true;
			return true;
		}

		return false;
    	
    }


    bool IsHardItemTutorial()
    {
		if(tData != null)
		{
			int level = Singleton<NetworkManager>.Instance.userInfo.game_level;
			var lList = Singleton<NetworkManager>.Instance.itemList;

			// Matches when any item unlocks at the step's gid, the step names an item, and that
			// gid equals the player's level.
			var data = lList.Where(item => (item.unlock_level == tData.gid)
								&& (tData.item_id != 0)
								&& (tData.gid == level));

			return data.Count() > 0;
		}

		return false;
    }

	private void SetIngameItemTutorial()
    {
		int idx = 0;
		int gid = tData.gid;
		// gid 13, 15, 18 and 20 pick slots 0 to 3, and any other gid uses slot 0.
		switch(gid)
		{
			case 13 : idx = 0; break;
			case 15: idx = 1; break;
			case 18 : idx = 2; break;
			case 20 : idx = 3; break;
		}

		var item = uiHardItems[idx];

		ChangeUiHardItemLayer(false, item);
		EventDispatcher.ListenerDelegate callBack = null;

		// callBack is assigned before the handler can run, so the handler removes itself and fires
		// once, restoring the item's layer and advancing.
		item.AddEventListener(SELECT, callBack = (type) => 
		{
			item.RemoveEventListener(SELECT, callBack);
			ChangeUiHardItemLayer(true, item);
			CheckNextTutorial();
		});
    }

	private void ChangeUiHardItemLayer(bool isDefault, UIHardItem ui)
	{
		Canvas canvas = ui.GetComponent<Canvas>();

		if(isDefault)
		{
		   canvas.sortingLayerName="UI";
		   canvas.sortingOrder = 1;
		}
		else
		{
		    canvas.sortingLayerName="PopUp";
		    canvas.sortingOrder = 2;
		}
	}

	#region 손가락, 화살표 - 위치 세팅
	void SetFingerPos()
    {
    	finger.SetActive(false);
    	if(!string.IsNullOrEmpty(tData.finger_position))
    	{
    		var groups = GetTiles(tData.finger_position);
    		finger.SetActive(true);

    		// The finger points at the first listed tile, offset 0.28 right and 0.7 down in local
    		// space.
    		var pos = groups[0].transform.localPosition;
    		pos.x += 0.28f;
    		pos.y -= 0.7f;
    		finger.transform.localPosition = pos;
    	}

    }

	void SetArrow()
    {
    	for (int i = 0; i < Arrows.Length; i++)
    	{
    		var arrow = Arrows[i];
    		arrow.SetActive(false);
    	}

    	if(!string.IsNullOrEmpty(tData.arrow_position))
    	{
    		var groups = GetTiles(tData.arrow_position);

    		int j = 0;
    		// One arrow per listed tile; more tiles than Arrows throws an index error.
    		foreach(var item in groups)
			{
				GameObject arrow = Arrows[j];
				arrow.SetActive(true);

				var pos = item.transform.position;
				pos.x -= 0.2f;
				pos.y += 1f;
				arrow.transform.position = pos;

				_arrowTiles.Add(item);
				j++;
			}

    	}

    }

	#endregion 손가락, 화살표 - 위치 세팅

	#region 타겟 타일 세팅 (맨 앞으로)
	void TargetBlocksLayerChange()
	{
		if(!string.IsNullOrEmpty(tData.coordination))
		{
			var tiles = GetTiles(tData.coordination);

			foreach (var item in tiles)
			{
				Block block = item.getBlock();

				if(block != null)
				{
					// Blocks go to PopUp order 2 and covers to order 3, so covers stay drawn above
					// their blocks.
					block.ChangeLayer("PopUp", 2);
					block.ShowIcon();
					_targetBlocks.Add(block);
				}

				Block cover = item.GetCover();

				if(cover != null)
				{
					cover.ChangeLayer("PopUp" , 3);
					cover.ShowIcon();
					_targetBlockCover.Add(cover);
				}
			}
		}
	}
	#endregion 타일 세팅 (맨 앞으로)

	#region 타일 터치 세팅
	void SetTouchTiles()
	{
		var groups = GetTiles(tData.touch_position);
		//타겟 타일만  터치된다.
		foreach (var item in groups)
		{
			item.GetComponent<CircleCollider2D>().enabled = true;
		}
	}

	void AllTileTouchBlockingControl(bool isEnable)
	{
		var tiles = Singleton<MapDataManager>.Instance.GetAllSlots();

		foreach (var item in tiles)
		{
			// SLEEP tiles are left alone by both disabling and enabling.
			if(item.currentState != TILE_SLOT_STATE.SLEEP)
			{
				item.GetComponent<CircleCollider2D>().enabled = isEnable;
			}
		}
	}



	List<TileSlot> GetTiles(string tilePosValue)
	{
		var mMgr = Singleton<MapDataManager>.Instance;
		List<TileSlot> groups = new List<TileSlot>();

		// Example: "11_7^11_8" yields the tiles at (11, 7) and (11, 8), with the first number
		// passed as the vertical axis; a part without '_' throws on vs[1].
		foreach (var item in tilePosValue.Split('^'))
		{
			var vs = item.Split('_');
			//11_7 11_8 11_9.    ==> "좌표계 11열7행 ^ 11열 8행 ^ 11열 9행 모두"라 표것임.
			if(vs.Length > 0)
			{
				int axisVert = int.Parse(vs[0]);
				int axisHorz = int.Parse(vs[1]);
				var tile = mMgr.getTileSlot(axisVert, axisHorz);
				groups.Add(tile);
			}
		}

		return groups;
	}
	#endregion

	void CheckNextTutorial()
	{
		Singleton<Ingame.TutorialManager>.Instance.CheckNextTutorial();
	}
    public void CompleteOneStopTutorial()
	{
		//타겟 타일 OFF
		ReturnFloatTilesAndBlocks();


		finger.SetActive(false);
		_arrowTiles.Clear();
		_targetBlocks.Clear();
		_targetBlockCover.Clear();
	}

	void ReturnFloatTilesAndBlocks()
	{
		if(_IsHardItemTutorial)
			return;

		foreach (var item in _targetBlocks)
		{
			//PopUp을 제외하고 전부 레이어 크기는 블록 타입을 따르므로
			item.ChangeLayer("Block" , 0);
			//TNT는 항상 보이므로
			if(item is BlockTNT)
			{
				// TNT blocks hide their icon again when lowered, undoing the ShowIcon from
				// raising.
				item.HideIcon();
			}
		}

		foreach (var item in _targetBlockCover)
		{
			//PopUp을 제외하고 전부 레이어 크기는 블록 타입을 따르므로
			item.ChangeLayer("Block" , 1);
		}
	}

	public void FinishTutorial()
	{
		//모든 튜토리얼 종료
		_IsHardItemTutorial = false;

		// Touch returns to all non-sleeping tiles ten frames later.
		Observable.TimerFrame(10)
		.Subscribe(_ => {
			AllTileTouchBlockingControl(true);
		});
	}
}
