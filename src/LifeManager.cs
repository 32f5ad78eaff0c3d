using System;
using UnityEngine;

/// <summary>
/// Lives and timed buffs. A missing life comes back every LIFE_CHARGE_TIME seconds of game time, and at
/// the next start for the time the game was closed (device clock);
/// unlimited lives and the UFO/turtle/one-move/medal buffs run from their tick for their time
/// (seconds), and at the next start until their saved end time (device clock). The buff flags are ints: 1 on, 0 off.
/// </summary>
public class LifeManager : Singleton<LifeManager>
{
	public const int MAX_LIFE = 5;
	public const int LIFE_CHARGE_TIME = 1200;
	// 코인 광고 보상 후 다음 광고까지 기다리는 시간
	private const int COIN_AD_WAIT_TIME = 1200;
	private const string PP_LIFE = "LIFE_COUNT";
	private const string PP_LIFE_REST = "LIFE_REST_TIME";
	// The clock time (UTC timestamp) the count and countdown were saved at.
	private const string PP_LIFE_SAVED = "LIFE_SAVED_AT";
	// The clock times (UTC timestamps) unlimited lives and the buffs end at, 0 when off.
	private const string PP_FREE_LIFE_END = "FREE_LIFE_END";
	private const string PP_TURTLE_END = "TURTLE_BUFF_END";
	private const string PP_UFO_END = "UFO_BUFF_END";
	private const string PP_ONE_MOVE_END = "ONE_MOVE_BUFF_END";
	private const string PP_MEDAL_END = "MEDAL_BUFF_END";

	public int life = MAX_LIFE;
	/// <summary>다음 생명이 찰 때까지 남은 초 (가득 차 있으면 0)</summary>
	public int restTime = 0;

	public int isFreeLife = 0;
	public int freeFeedTime = 0;
	public int lastLifeTick = 0;

	public int isTurtleBuff = 0;
	public int TurtleBuffTime = 0;
	private int turtleTick = 0;

	public int isUFOBuff = 0;
	public int UFOBuffTime = 0;
	private int ufoTick = 0;

	public int isOneMoveBuff = 0;
	public int OneMoveBuffTime = 0;
	private int oneMoveTick = 0;

	public int isMedalBuff = 0;
	public int medalBuffTime = 0;
	private int medalTick = 0;

	public bool isCoinADWaiting = false;
	public int AdCoinLifeTick = 0;

	private bool started = false;
	private float secondTimer = 0f;

	private static int Now { get { return (int)Time.realtimeSinceStartup; } }

	public void StartLifeManager()
	{
		life = Mathf.Clamp(PlayerPrefs.GetInt(PP_LIFE, MAX_LIFE), 0, MAX_LIFE);
		restTime = life < MAX_LIFE ? Mathf.Clamp(PlayerPrefs.GetInt(PP_LIFE_REST, LIFE_CHARGE_TIME), 1, LIFE_CHARGE_TIME) : 0;
		// Lives refill for the time the game was closed, as the device clock tells.
		int saved = PlayerPrefs.GetInt(PP_LIFE_SAVED, 0);
		int closed = saved > 0 ? GameUtils.ConvertToTimestamp(DateTime.UtcNow) - saved : 0;
		if (life < MAX_LIFE && closed > 0)
		{
			restTime -= closed;
			while (restTime <= 0 && life < MAX_LIFE)
			{
				life++;
				restTime += LIFE_CHARGE_TIME;
			}
			if (life >= MAX_LIFE)
				restTime = 0;
		}
		isFreeLife = LoadBuff(PP_FREE_LIFE_END, out lastLifeTick, out freeFeedTime);
		isTurtleBuff = LoadBuff(PP_TURTLE_END, out turtleTick, out TurtleBuffTime);
		isUFOBuff = LoadBuff(PP_UFO_END, out ufoTick, out UFOBuffTime);
		isOneMoveBuff = LoadBuff(PP_ONE_MOVE_END, out oneMoveTick, out OneMoveBuffTime);
		isMedalBuff = LoadBuff(PP_MEDAL_END, out medalTick, out medalBuffTime);
		Save();
		secondTimer = 0f;
		started = true;
	}

	void Update()
	{
		if (!started)
			return;

		secondTimer += Time.deltaTime;
		while (secondTimer >= 1f)
		{
			secondTimer -= 1f;
			ChargeTick();
			// The free gacha draw's cooldown runs down with the clock as well.
			if (Singleton<NetworkManager>.Instance.freeGachaRemaintime > 0)
				Singleton<NetworkManager>.Instance.freeGachaRemaintime--;
		}

		if (isFreeLife == 1 && Now >= lastLifeTick + freeFeedTime) { isFreeLife = 0; freeFeedTime = 0; }
		if (isTurtleBuff == 1 && Now >= turtleTick + TurtleBuffTime) { isTurtleBuff = 0; TurtleBuffTime = 0; }
		if (isUFOBuff == 1 && Now >= ufoTick + UFOBuffTime) { isUFOBuff = 0; UFOBuffTime = 0; }
		if (isOneMoveBuff == 1 && Now >= oneMoveTick + OneMoveBuffTime) { isOneMoveBuff = 0; OneMoveBuffTime = 0; }
		if (isMedalBuff == 1 && Now >= medalTick + medalBuffTime) { isMedalBuff = 0; medalBuffTime = 0; }

		if (isCoinADWaiting && GameUtils.ConvertToTimestamp(DateTime.UtcNow) - AdCoinLifeTick >= COIN_AD_WAIT_TIME)
			isCoinADWaiting = false;
	}

	private void ChargeTick()
	{
		if (life >= MAX_LIFE)
		{
			restTime = 0;
			return;
		}
		restTime--;
		if (restTime <= 0)
		{
			life++;
			restTime = life < MAX_LIFE ? LIFE_CHARGE_TIME : 0;
			Save();
		}
	}

	private void Save()
	{
		PlayerPrefs.SetInt(PP_LIFE, life);
		PlayerPrefs.SetInt(PP_LIFE_REST, restTime);
		PlayerPrefs.SetInt(PP_LIFE_SAVED, GameUtils.ConvertToTimestamp(DateTime.UtcNow));
		SaveBuff(PP_FREE_LIFE_END, isFreeLife, lastLifeTick + freeFeedTime);
		SaveBuff(PP_TURTLE_END, isTurtleBuff, turtleTick + TurtleBuffTime);
		SaveBuff(PP_UFO_END, isUFOBuff, ufoTick + UFOBuffTime);
		SaveBuff(PP_ONE_MOVE_END, isOneMoveBuff, oneMoveTick + OneMoveBuffTime);
		SaveBuff(PP_MEDAL_END, isMedalBuff, medalTick + medalBuffTime);
	}

	/// <summary>A buff's end (game time) as a clock time.</summary>
	private static void SaveBuff(string key, int on, int end)
	{
		PlayerPrefs.SetInt(key, on == 1 ? GameUtils.ConvertToTimestamp(DateTime.UtcNow) + end - Now : 0);
	}

	/// <summary>A buff saved with its end time runs on from now for the time left; 1 when on.</summary>
	private static int LoadBuff(string key, out int tick, out int time)
	{
		tick = Now;
		time = Mathf.Max(0, PlayerPrefs.GetInt(key, 0) - GameUtils.ConvertToTimestamp(DateTime.UtcNow));
		return time > 0 ? 1 : 0;
	}

	/// <summary>무제한 생명 중에는 줄지 않는다</summary>
	public void RemoveOneLife()
	{
		if (isFreeLife == 1 || life <= 0)
			return;
		if (life >= MAX_LIFE)
			restTime = LIFE_CHARGE_TIME;
		life--;
		Save();
	}

	public void AddLife1()
	{
		if (life >= MAX_LIFE)
			return;
		life++;
		if (life >= MAX_LIFE)
			restTime = 0;
		Save();
	}

	public int GetCurrentHeartCount()
	{
		return life;
	}

	public void InitLifeTick() { lastLifeTick = Now; freeFeedTime = 0; }
	public void InitTurtleTick() { turtleTick = Now; TurtleBuffTime = 0; }
	public void InitUFOTick() { ufoTick = Now; UFOBuffTime = 0; }
	public void InitOneMoveTick() { oneMoveTick = Now; OneMoveBuffTime = 0; }
	public void InitMedalTick() { medalTick = Now; medalBuffTime = 0; }

	/// <summary>무제한 생명이면 남은 무제한 시간, 아니면 다음 생명까지 남은 시간</summary>
	public string RefreshLifeTime()
	{
		if (isFreeLife == 1)
			return FormatTime(lastLifeTick + freeFeedTime - Now);
		return FormatTime(restTime);
	}

	public string RefreshTurtleTime()
	{
		return FormatTime(turtleTick + TurtleBuffTime - Now);
	}

	public string RefreshUFOTime()
	{
		return FormatTime(ufoTick + UFOBuffTime - Now);
	}

	private static string FormatTime(int seconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Mathf.Max(0, seconds));
		if (span.TotalHours >= 1)
			return string.Format("{0}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
		return string.Format("{0:D2}:{1:D2}", span.Minutes, span.Seconds);
	}

	void OnApplicationPause(bool paused)
	{
		if (started && paused)
			Save();
	}

	public override void OnApplicationQuit()
	{
		if (started)
			Save();
		base.OnApplicationQuit();
	}
}
