/*
 * The special-block creation step in the logic sequence. It receives the matched slots, and when
 * five or more matched, it merges them into a new special block on the first matched slot. The
 * match size chooses the kind: a rocket, TNT or a UFO. Matched blocks are detached, damage
 * neighbouring obstacles and count toward goals, then fly into the new block. After 0.5 s the drop
 * lock is released and score is added. Smaller matches skip creation and pass straight to the DROP
 * step with the same slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System.Linq;
using System;

public class SpecialBlockSpawner : MonoBehaviour, IController, IFlowController
{
    [SerializeField] private BlockPreviewIconController _blockIconPreviewController;
    
    private LOGIC_SEQUENCE _logicSequence = LOGIC_SEQUENCE.SPECIAL_BLOCK_MAKE;
    private List<TileSlot> _matchingSlots;
    private List<Block> _matchingBlocks;            
    private TileSlot _selectedTile;
    private BlockFactory _blockFactory;
    private MapDataManager _mapDataManager;
    private bool _isTweening;
    private string _currentMatchingCode;
    
    private int _debugLogicInputCount;
    private List<Block> _aroundObstacles = new List<Block>();
    private List<TileSlot> _lockedSlots = new List<TileSlot>();
    
    private void Start()
    {
        _blockFactory = BlockFactory.Instance;
        _mapDataManager = MapDataManager.Instance;
    }
    
    public LOGIC_SEQUENCE logicSequence
    {
        get { return _logicSequence; }
    }

    public void execute(ObserverData data)
	{
        _lockedSlots.Clear();
        _aroundObstacles.Clear();

        // Parameter 0 must be a non-empty List<TileSlot>; its first slot is where the special
        // block forms, and that slot's code chooses the UFO variant.
        _matchingSlots = data.getParams(0) as List<TileSlot>;
        _matchingBlocks = _matchingSlots.Select(t => t.getBlock()).ToList();
        _selectedTile = _matchingSlots[0];
        _currentMatchingCode = _selectedTile.code;
        Check();
    }

    private void Check()
    {
        int matchingSlotsCount = _matchingSlots.Count;

        // Matches under five build nothing, but the drop still runs.
        if (matchingSlotsCount < 5)
        {
            nextLogic();
            return;
        }
        _isTweening = true;
        // The turn is marked as not complete until TurnCompleteController runs again.
        TurnCompleteController.IS_TURN_COMPLETE = false;

        _selectedTile.HideBlock();

        DropController.ADDDropLockCount(GetType());
        DisConnectMatchingBlocks();

        // Sizes in the IsRange bands 5–6 and 7–9 give a rocket or TNT; 10 or more gives a UFO.
        if (MathUtil.IsRange(5, 6, matchingSlotsCount))
        {
            CreateRocket();
        }
        else if (MathUtil.IsRange(7, 9, matchingSlotsCount))
        {
            CreateTNT();
        }
        else if (matchingSlotsCount >= 10)
        {
            CreateUFO();
        }
    }

    private void DisConnectMatchingBlocks()
    {
        for (int i = 0; i < _matchingBlocks.Count; i++)
        {
            var block = _matchingBlocks[i];
            var slot = block.getConnectedSlot();

            // Each block is moved under the board before its slot lets go of it, so it stays
            // visible while it flies to the new block.
            block.transform.SetParent(BlockBoard.Instance.transform);

            // This must run while the slot still holds the matched block, because it reads
            // slot.getBlock() for the damage source.
            CheckMatchingAroundObstacle(slot);

            block.CheckAndCoverDamage(block.code);

            IngameDataStorage.Instance.CollectGoal(block.code);

            slot.disconnectBlock();
        }
    }

	private void CheckMatchingAroundObstacle(TileSlot slot)
	{
		List<TileSlot> slots = _mapDataManager.GetAroundSixSlots(slot.col, slot.row);
		Block matchingBlock = slot.getBlock();
		foreach (TileSlot s in slots)
		{
			Block block = s.getBlock();

			// _aroundObstacles makes an obstacle next to several matched slots take only one hit
			// per match.
			if (block != null && block is IAroundMatchingObstacle && !_aroundObstacles.Contains(block))
			{				
                _lockedSlots.Add(s);
                _aroundObstacles.Add(block);
				(block as IAroundMatchingObstacle).OnDamage(matchingBlock);
			}
		}	
	}

    private void MoveToSpecialBlock(Block specialBlock)
    {
        int delayBase = 0;

        AudioManager.PlayEffect(SoundCommon.MATCH);
        
        for (int i = 0; i < _matchingBlocks.Count; i++)
        {
            var block = _matchingBlocks[i];

            block.ChangeLayer("Effect2", 0);
            block.MergeToSpecialBlock(_selectedTile, ()=> {});
        }

        // The drop lock taken in Check is released after the 0.5 s merge, just before score and
        // the next step.
        Observable.Timer(TimeSpan.FromSeconds(0.5f)).Subscribe(_ =>
        {
            _debugLogicInputCount--;
			
            _isTweening = false;    
            var sieblock = specialBlock as SpecialBlock;

			DropController.DecreaseDropLockCount();		
            
            SetScore(sieblock);       
            CreateComplete();
        });
    }

    private void SetScore(SpecialBlock block)
    {
        int score = GameDefine.CREATE_ROCKET_SCORE;
        if (block is BlockTNT)
        {
            score = GameDefine.CREATE_TNT_SCORE;
        }
        else if (block is BlockUFO)
        {
            score = GameDefine.CREATE_UFO_SCORE;
        }

        // Score is the per-type value times the match size; for example, TNT from 8 slots adds
        // CREATE_TNT_SCORE × 8.
        int setScore = score * _matchingSlots.Count;
        ScoreManager.Instance.AddScore(setScore);
    }

    private void PlayCreateRocketEffect(Block specialBlock, string trigger)
    {
        var anim = PlayCreateEffect(specialBlock);
        anim.SetTrigger(trigger);
    }

    private Animator PlayCreateEffect(Block specialBlock)
    {
        // The effect is chosen by the special block's code and pinned to the block's origin.
        var anim = EffectFactory.Instance.GetSpecialBlockCreateEffect(specialBlock.code);

        anim.transform.SetParent(specialBlock.transform);
        anim.transform.localPosition = Vector2.zero;
        
        return anim;
    }
    
    private void CreateRocket()
    {
        Block target = _blockFactory.GetBlock(GameDefine.ROCKET);
        (target as SpecialBlock).UseCreateEffect = true;

        _selectedTile.connectBlock(target);
        
        MoveToSpecialBlock(target); 
        target.transform.SetParent(_selectedTile.transform);
        target.transform.localPosition = Vector2.zero;
    }

    private void CreateTNT()
    {
		Block target = _blockFactory.GetBlock(GameDefine.TNT);
        (target as SpecialBlock).UseCreateEffect = true;

        _selectedTile.connectBlock(target);
		
        MoveToSpecialBlock(target);
        target.transform.SetParent(_selectedTile.transform);
        target.transform.localPosition = Vector2.zero;
    }

    private void CreateUFO()
    {
		// The UFO code is "u" plus the second character of the matched code; a code whose second
		// character is 3 gives "u3".
		Block target = _blockFactory.GetBlock($"u{_currentMatchingCode[1]}");

        (target as SpecialBlock).UseCreateEffect = true;
		
        _selectedTile.connectBlock(target);

        MoveToSpecialBlock(target);
        target.transform.SetParent(_selectedTile.transform);
        target.transform.localPosition = Vector2.zero;
    }	

    private void CreateComplete()
    {
        nextLogic();
    }

    private void nextLogic()
    {
        // The preview check is deferred two frames so it runs after DROP has started, and it is
        // cancelled if this component is destroyed.
        Observable.TimerFrame(2).Subscribe(_ => 
        {
            CheckSpecialBlockPreview();
        }).AddTo(this);

        ObserverData data = new ObserverData();
        data.addParams(_matchingSlots);
		GameManager.Instance.executeLogic(LOGIC_SEQUENCE.DROP, data);
    }

    private void CheckSpecialBlockPreview()
    {
        _blockIconPreviewController.Check();
    }

    public void Init()
	{
	}

    public void LevelStart()
    {
    }

    public void LevelFinish()
    {
    }
}
