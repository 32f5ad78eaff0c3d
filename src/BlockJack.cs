/*
 * Jack-in-the-box obstacle that is never removed by damage: each hit adds score, counts the ojg
 * goal, hides the idle effector and plays a pop animation. When the pop ends, the pop effect is
 * returned, a collecting figure flies to the goal display if ojg is a goal, and the idle animation
 * resumes. While pooled-in, a 180-frame timer randomly replays the idle animation. Hits also feed
 * a subject that groups them into bursts.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UniRx;

public class BlockJack : BlockObstacle, IAroundMatchingObstacle
{
	[SerializeField] private GameObject jumpEffectPrefab;
	[SerializeField] private Effector _effector;

	/// <summary>
	/// Receives one value per hit; it is created in Start, so OnDamage needs Start to have run.
	/// </summary>
	private Subject<int> subject;
	private IDisposable idleAnimTimer;
	private int breakCount = 0;

	private void Start()
	{
		AddHitObserver();
	}

	public override void ShowFromPool()
	{
		base.ShowFromPool();
		CheckPlayIdleTime();
		PlayIdle();
	}

	private void AddHitObserver()
	{
		subject = new Subject<int>();
		// Buffer emits the collected hits each time 150 ms pass with no new hit. Skip(1).Take(1)
		// lets the second such burst through and ends the pass, and Repeat starts the next pass.
		subject
			.Buffer(subject.Throttle(TimeSpan.FromMilliseconds(150))) // 150ms의 refresh 링크 시간
			.Skip(1)
			.Take(1)
			.Repeat()
			.Subscribe(__ =>
			{
			},
			null,
			() =>
			{
				ChangeState(BLOCK_STATE.IDLE);
				Debug.Log("잭인더 박스 상태 원복");
			})
			.AddTo(this);
	}

	private void CheckPlayIdleTime()
	{
		// Created on each ShowFromPool and disposed in OnReturnToPool, so each timer lives only
		// while the block is in play.
		this.idleAnimTimer = Observable.IntervalFrame(180).
			Subscribe(_ =>
			{
				// The integer upper bound is exclusive. With JackBoxCount 5 the draw is 1 to 4, so
				// a NORMAL jack idles on about one check in four; with 2 or fewer, every check
				// gives 1.
				var jackIdleRatio = UnityEngine.Random.Range(1, Singleton<MapDataManager>.Instance.JackBoxCount);
				if (1 == jackIdleRatio && BLOCK_STATE.NORMAL == currentState)
				{
					PlayIdle();
				}
			})
			.AddTo(this);
	}

	private void PlayIdle()
	{
		// The listener removes itself and stops the effector after one play, so listeners do not
		// pile up across repeated idles.
		_effector.AddOnCompleteListener(() =>
		{
			_effector.RemoveListener();
			_effector.Stop();
		});
		_effector.Play("JackInTheBoxIdle");
		AudioManager.PlayEffect(SoundCommon.JACK_IDLE, false);
	}

	public override void OnDamgeByItem(HardItemController controller)
	{
		if (null == _connectedSlot)
		{
			return;
		}
		OnDamage(null);
	}

	public override void OnDamageBy(string code)
	{
		OnDamage(null);
	}

	public void OnDamage(Block block)
	{
		// No state check here: every hit, even during a running pop, scores and counts the goal
		// again.
		subject.OnNext(1);
		_effector.gameObject.SetActive(false);
		Singleton<IngameDataStorage>.Instance.CollectGoal("ojg", false);

		Singleton<ScoreManager>.Instance.AddScore(GameDefine.COLLECT_JACK_IN_THE_BOX);

		var effect = Singleton<EffectFactory>.Instance.GetEffectByName("FX_JackInTheBox");
		var effector = effect.GetComponent<Effector>();
		// The pop effect comes from the shared pool and is handed back in its own completion,
		// before the idle effector is shown again.
		effector.AddOnCompleteListener(() =>
			{
				effector.RemoveListener();
				Singleton<EffectFactory>.Instance.ReturnEffect(effect.gameObject);
				if (Singleton<IngameDataStorage>.Instance.IsGoalBlock("ojg"))
				{
					MoveToTop();
				}
				_effector.gameObject.SetActive(true);
				PlayIdle();
			});
		effector.Play("JackInTheBoxA");
		effect.transform.SetParentWithZeroPos(this.transform);
		AudioManager.PlayEffect(SoundCommon.JACK_ACTIVE, false);
	}

	protected override void MoveToTop()
	{
		var jack = Singleton<EffectFactory>.Instance.GetEffectByName("FX_JackInTheBox_Collecting");
		jack.transform.SetParentWithZeroPos(this.transform.parent);
		jack.GetComponent<Effector>().Play("JackInTheBoxB");
		Vector3 orgPos = this.transform.position;
		// The start is jittered by -1 to 1.5 in x and -1 to -0.5 in y. The target is the goal
		// item's position lowered by 1.5.
		orgPos.x = orgPos.x + UnityEngine.Random.Range(-1.0f, 1.5f);
		orgPos.y = orgPos.y + UnityEngine.Random.Range(-1.0f, -0.5f);
		Vector2 dest = UIIngameTopGoalItem.goalItemPos["ojg"];
		dest.y = dest.y - 1.5f;
		var distance = Vector2.Distance(orgPos, dest);
		// Flight time scales with distance: 8 units gives 0.8 seconds.
		var duration = distance * 0.1f;

		Vector3[] path = new Vector3[] {
			orgPos,
			dest,
		};

		jack.transform.DOPath(path,duration, PathType.CatmullRom).SetEase(Ease.Linear).
			OnComplete(()=>
			{
				Singleton<EffectFactory>.Instance.ReturnEffect(jack.gameObject);
				SignalManager<object>.Notify(SignalTypes.UPDATE_GOAL_BLOCK_DISPLAY, new SignalData<object>());
			});

		var orgScale = jack.transform.localScale;
		var doScale = 1;
		var goalScale = getGoalMoveScale();
		var sequence = DOTween.Sequence();
		// Scale reaches 1 over the first 60 percent of the flight (0.48 s of 0.8), then the goal
		// scale over the rest. The original scale is restored afterwards so the pooled effect
		// starts clean.
		sequence.Append(jack.transform.DOScale(new Vector3(doScale, doScale, 1), duration*0.6f));
		sequence.Append(jack.transform.DOScale(new Vector3(goalScale, goalScale, 1), duration*0.4f)).OnComplete(()=>{
			jack.transform.localScale = orgScale;
		});
	}

	protected override void PlayBreakEffect()
	{
		var effect = Singleton<EffectFactory>.Instance.GetBlockBreakEffect(code);
		effect.transform.SetParent(Singleton<BlockBoard>.Instance.transform);
		// Parented to the board and placed at the parent's local position, so the effect stays
		// where the slot is.
		effect.transform.localPosition = transform.parent.localPosition; //위치 수정
		// This timer is not bound to the jack with AddTo, so the effect is returned even if the
		// jack is pooled first.
		Observable.Timer(TimeSpan.FromSeconds(0.5)).
			Subscribe(__ =>
			{
				Singleton<EffectFactory>.Instance.ReturnEffect(effect);
			});

		CollectGoal();
	}

	public override void CollectGoal(bool isDisplayUpdate = true)
	{
		Singleton<IngameDataStorage>.Instance.CollectGoal("ojg", false);
	}

	private void CreateJumpEffect()
	{
		var jumpEffect = Instantiate(jumpEffectPrefab);
		jumpEffect.transform.SetParent(transform.parent);
		jumpEffect.transform.localPosition = transform.localPosition;
	}

	public override void OnSyncDamageBySpecialBlock(string attackerCode = "")
	{
		OnDamage(null);
	}

	public override void OnReturnToPool()
	{
		base.OnReturnToPool();
		// Stops the random idle checks; ShowFromPool starts a fresh timer on reuse.
		idleAnimTimer.Dispose();
	}
}
