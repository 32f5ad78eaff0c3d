/*
 * Runs the ingame scene. On Awake it sorts the components on the serialized refControllers objects
 * into three lookups: every IController by its runtime type, the IUpdateControllers ticked each
 * frame, and the IFlowControllers keyed by LOGIC_SEQUENCE. It then calls Init on every controller.
 * levelStart loads the level data, resets IngameDataStorage, calls LevelStart on every controller
 * and the UI, and starts a chain of one-shot callbacks: start slide done, slots unlocked and
 * settled, shuffle check, start items, then tutorial check and input re-enabled. executeLogic lets
 * other code run a flow step by sequence, and levelFinish tears the level down through the
 * controllers, factories, UI and score.
 */
using System;
using System.Collections.Generic;
using Ingame;
using UnityEngine;
using UniRx;

public class GameManager : Singleton<GameManager> {
    [SerializeField]
    private LevelDataParser         levelDataParser     = null;
	[SerializeField]
	private UIIngameMain			uiMain				= null;
	[SerializeField]
	public Transform PopUpContainer = null;
    [SerializeField]
	public GameObject LoadingBlocker = null;
    [SerializeField]
    public GameObject LoadingTextAni= null;
    [SerializeField]
    public GameObject LoadingAni = null;

    public GameObject popUpBlocker = null;
    public GameObject CoinUI;
    public RectTransform CoinPos;
    public RectTransform HeartPos;
    public GameObject LifeUI;

    [SerializeField]
    private List<GameObject> refControllers = new List<GameObject>();

    /// <summary>
    /// Keyed by GetType(), so getController&lt;T&gt; finds a controller only when T is its exact
    /// runtime type, not a base class or interface. Two controllers of the same type make Add
    /// throw.
    /// </summary>
    private Dictionary<System.Type, IController> allControllersByType = new Dictionary<Type, IController>();
    private List<IUpdateController> updateControllers = new List<IUpdateController>();
    /// <summary>
    /// Holds one controller per sequence. A second controller reporting the same logicSequence
    /// makes Add in setFlowControllers throw.
    /// </summary>
    private Dictionary<LOGIC_SEQUENCE, IFlowController> flowControllers = new Dictionary<LOGIC_SEQUENCE, IFlowController>();
    public GameManager ME;

    public int item1Cnt;
	public int item2Cnt;
	public int item3Cnt;
    public int item4Cnt;
    public int item5Cnt;

    //퀘스트 스팀 카운트수(GameMain에서 셋팅)
    public int quest_cnt_1;
	public int quest_cnt_2;
    public int quest_cnt_3;

    /// <summary>
    /// Cleared at the top of levelStart and set in levelFinish, after the UI has finished but
    /// before ScoreManager.LevelFinish runs.
    /// </summary>
    public bool IsLevelFinish = false;


    void Awake()
    {
        GameGlobalData.CURRENT_SCENE = GameGlobalData.INGAME_SCENE;
        ME = this;
        // The lookups are filled before initAllControllers, so by the time Init runs on any
        // controller, getController can already reach all the others.
        setAllControllers();
        setFlowControllers();
        setUpdateControllers();
        subscribeObservable();
        initAllControllers();
        Application.targetFrameRate = 60;
    }

    public void ShowNetworkLoadingBlocker(bool isShow)
    {
        LoadingBlocker.SetActive(isShow);
        LoadingAni.gameObject.SetActive(isShow);
        LoadingTextAni.gameObject.SetActive(isShow);
    }

    void Start()
	{
        List<ItemList_Json> jsonItemList = Singleton<NetworkManager>.Instance.itemList;
        foreach(ItemList_Json item in jsonItemList)
        {
            DebugX.Log(item.iid + " _ " + item.name);
        }

        levelStart();
    }

    public void	OnClickLevelRestart()
	{
	}


	void subscribeObservable()
	{
	}

	void setAllControllers()
	{
		foreach (GameObject go in refControllers)
		{
			// One GameObject can land in all three lookups if it carries components for several
			// interfaces; objects with none of them are skipped.
			IController ic = go.GetComponent<IController>();
			if (ic != null)
			{
				this.allControllersByType.Add(ic.GetType(), ic);
			}
		}
	}

    void setUpdateControllers()
    {
        foreach (GameObject go in refControllers)
        {
            IUpdateController iuc = go.GetComponent<IUpdateController>();

            if (iuc != null)
            {
                updateControllers.Add(iuc);
            }
        }
    }


    void setFlowControllers()
    {
        foreach (GameObject go in refControllers)
        {
            IFlowController ifc = go.GetComponent<IFlowController>();

            if (ifc != null)
            {
                flowControllers.Add(ifc.logicSequence, ifc);
            }
        }
    }

    void initAllControllers()
    {
        foreach (IController ic in this.allControllersByType.Values)
        {
            ic.Init();
        }
    }
   
    void Update()
    {
        foreach(IUpdateController iuc in updateControllers)
        {
            iuc.OnUpdate();
        }
    }


    public void		levelStart()
    {
        IsLevelFinish = false;
        LevelData levelData;
        if (GameGlobalData.isTreauseLevel)
        {
            // A treasure level is built from the server's treasure level list (NowPlayTreasureLevel is 1-based too);
            // its one star point stands for all three.
            tBoxGameInfo_Json tBox = Singleton<NetworkManager>.Instance.tBoxlevelInfoList[GameGlobalData.NowPlayTreasureLevel-1];
            levelData = new LevelData { gid = tBox.gid, move = tBox.moves, block_data = tBox.block_data, block_cover_data = tBox.block_cover_data, drop_block_data = tBox.drop_block_data,
                drop_rate = tBox.drop_rate, goal_data = tBox.goal_data, star_point_1 = tBox.star_point, star_point_2 = tBox.star_point, star_point_3 = tBox.star_point };
        }
        else
        {
            // Level numbers are 1-based, so level 1 reads index 0. A level of 0, or one past the
            // list's end, throws here.
            levelData = Singleton<NetworkManager>.Instance.levelInfoList[GameGlobalData.NowPlayLevel-1];
        }
        // Stored first because IngameDataStorage.LevelStart, a few lines down, copies
        // loadLevelData into its own state.
        Singleton<HomeStoryGlobalDataStorage>.Instance.loadLevelData = levelData;

        AudioManager.StopAll();

        levelDataParser.Parse();

		Singleton<IngameDataStorage>.Instance.LevelStart();



		// Runs after IngameDataStorage.LevelStart, so the move count and remaining goal counts are
		// already reset when controllers start.
		foreach (var item in this.allControllersByType)
		{
			item.Value.LevelStart();
		}

        uiMain.LevelStart();

		ShowLevelStartSlidePopUp();

        SendLevelEnterAppEventForNewUser();
    }

    void SendLevelEnterAppEventForNewUser()
    {
        int nowLevel = GameGlobalData.NowPlayLevel;
        int userLevel = Singleton<NetworkManager>.Instance.userInfo.game_level;

        // Sends only when the played level equals the user's game_level and is below 47. For
        // example, a user at 12 entering level 12 sends "12Level Entered", while replaying level 5
        // sends nothing.
        if(nowLevel == userLevel && nowLevel < 47)
        {
            string evtName = userLevel + "Level Entered";
            Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M(evtName);
        }
    }
    void ShowLevelStartSlidePopUp()
	{
		// Declared as null first so the lambda can refer to itself and remove its own listener,
		// making it fire once; the later handlers use the same pattern.
		EventDispatcher.ListenerDelegate callBack = null;
		callBack = (type) =>
		{
			SlideManager.Instance.RemoveEventListener(EventDispatcher.COMPLETE, callBack);

			OnCloseLevelStart();
		};
		SlideManager.Instance.AddEventListener(EventDispatcher.COMPLETE, callBack);
		SlideManager.Instance.ShowSlide_GameStart();
    }

	void OnCloseLevelStart()
	{
		CheckEmptySlotAndDrop();
	}

    void CheckEmptySlotAndDrop()
    {
        List<TileSlot> slots = MapDataManager.Instance.GetAllSlots();

        for (int i = 0; i < slots.Count; ++i)
        {
            TileSlot slot = slots[i];
			// Sleeping slots are left locked.
			if ( slot.IsSleep ) continue;
			slot.UnLock();
        }

        IDisposable disposable = null;
        // The subscription checks every frame, each tick delayed by one frame, and scans all
        // slots. It waits while any slot is LOCK or any block is dropping or not IDLE. Once
        // everything has settled it disposes itself, so ShuffleCheck runs exactly once.
        disposable = Observable.EveryUpdate().DelayFrame(1).Subscribe(
				__ => {
					for (int n = 0; n < slots.Count; ++n)
					{
						TileSlot slot = slots[n];
						Block block = slot.getBlock();

						// This return leaves the whole lambda, not just the loop, so the scan is
						// retried on the next frame.
						if (slot.currentState == TILE_SLOT_STATE.LOCK)
							return;

						if (block != null)
						{
							if (block.currentDropState != DROP_STATE.NONE || block.currentState != BLOCK_STATE.IDLE)
								return;
						}
					}
					disposable.Dispose();
                    ShuffleCheck();
				}
		);

    }

    void ShuffleCheck()
    {
        // Throws KeyNotFoundException if no ShuffleChecker is among refControllers.
        ShuffleChecker shuffleChecker = this.getController<ShuffleChecker>();

        EventDispatcher.ListenerDelegate handler = null;
        handler = (type) =>
        {
            shuffleChecker.RemoveEventListener(EventDispatcher.COMPLETE, handler);

            RunStartItems();
        };
        shuffleChecker.AddEventListener(EventDispatcher.COMPLETE, handler);
        shuffleChecker.JustShuffleCheckNotNextLogic();
    }

    void RunStartItems()
    {
        StartItemController startItemController = this.getController<StartItemController>();

        EventDispatcher.ListenerDelegate handler = null;
        handler = (t) =>
        {
            startItemController.RemoveEventListener(EventDispatcher.COMPLETE, handler);
            CheckTutorial();
            // Input goes back to DEFAULT 10 frames after the tutorial check starts, without
            // waiting for the tutorial's COMPLETE.
            Observable.TimerFrame(10).Subscribe(_ => {
                this.getController<InputController>().ChangeState(INPUT_STATE.DEFAULT);
            });
            
        };
        startItemController.AddEventListener(EventDispatcher.COMPLETE, handler);
        startItemController.Run();
    }

    void CheckTutorial()
    {
        TutorialManager manager = TutorialManager.Instance;

        EventDispatcher.ListenerDelegate handler = null;
        handler = (type) =>
        {
            manager.RemoveEventListener(EventDispatcher.COMPLETE, handler);
        };
        // The handler only unsubscribes itself; nothing else in this chain waits on the tutorial.
        manager.AddEventListener(EventDispatcher.COMPLETE, handler);

        manager.Check();
    }

    public void levelFinish()
    {
        AudioManager.StopAll();
        foreach (var item in this.allControllersByType)
        {
            item.Value.LevelFinish();
        }
        // The factories are cleared after every controller's LevelFinish, so their pooled objects
        // are despawned only once the controllers are done.
        BlockFactory.Instance.LevelFinish();
        EffectFactory.Instance.LevelFinish();

        uiMain.LevelFinish();

        IsLevelFinish = true;

        ScoreManager.Instance.LevelFinish();
    }

    public void		executeLogic(LOGIC_SEQUENCE seq, ObserverData flowData, bool needDelay = true)
    {
        // With the default, the step runs about 20 ms later through Observable.Timer; with false,
        // it runs synchronously inside the caller.
        if(needDelay)
        {
            Observable.Timer(TimeSpan.FromMilliseconds(20)).Subscribe(
                __ => {
                    ExecuteController(seq, flowData);
                });
        }
        else
        {
            ExecuteController(seq, flowData);
        }
        
    }

    void ExecuteController(LOGIC_SEQUENCE seq, ObserverData flowData)
    {
        // Throws KeyNotFoundException when no flow controller was registered for seq.
        IFlowController targetController = flowControllers[seq];
        targetController.execute(flowData);
    }

    public T	getController<T>() where T:class
    { 
        // Throws KeyNotFoundException when no controller has exactly the type T.
        return this.allControllersByType[typeof(T)] as T;
    }


    public void CheckQuest()
    {
        // Quest slots 0, 1 and 2 fill quest_cnt_1, quest_cnt_2 and quest_cnt_3, and a slot with no
        // matching quest gets 0.
        quest_cnt_1 = CheckCountQuest(0);
        quest_cnt_2 = CheckCountQuest(1);
        quest_cnt_3 = CheckCountQuest(2);
    }

    // What this level collected of quest goal's q_goal (a goal block code).
    public int CheckCountQuest(int goal)
    {
        List<QuestInfo_Json> quests = Singleton<NetworkManager>.Instance.questInfoList;
        IngameDataStorage storage = Singleton<IngameDataStorage>.Instance;
        // Returns 0 when the quest list is null, the index is past its end, or the quest's block
        // is not a goal of this level.
        if (quests == null || goal >= quests.Count || !storage.IsGoalBlock(quests[goal].q_goal))
            return 0;
        // goalBlocks holds the target and collectGoals counts down from it, so the difference is
        // the amount collected. For example, a target of 20 with 5 remaining gives 15.
        return storage.goalBlocks[quests[goal].q_goal] - storage.collectGoals[quests[goal].q_goal];
    }


    void OnDestroy()
    {
    }
}
