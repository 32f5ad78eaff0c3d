/// <summary>
/// 메타 콘텐츠: 하드웨어 공유(연속 성공/실패 공유 팝업) 카운터와 인게임 광고 부스터.
/// </summary>
public class MetaContentsManager : Singleton<MetaContentsManager>
{
	/// <summary>연속 횟수 카운터. 성공은 limit 의 배수마다, 실패는 limit 이상이면 공유를 권한다</summary>
	public class StreakCounter
	{
		/// <summary>
		/// The period of the counter: shares are offered at every multiple of it on success, and
		/// from it onward on failure.
		/// </summary>
		private readonly int limit;

		public int Count { get; private set; }

		public StreakCounter(int limit)
		{
			this.limit = limit;
		}

		public void Increase() { Count++; }
		public void Reset() { Count = 0; }
		/// <summary>
		/// With limit 5, counts 5 and 10 give true and 0 gives false, so a share is offered once
		/// per five wins in a row.
		/// </summary>
		public bool IsMultipleOf() { return Count > 0 && Count % limit == 0; }
		/// <summary>
		/// With limit 3 this stays true at 3, 4 and beyond until Reset, unlike IsMultipleOf.
		/// </summary>
		public bool IsGreater() { return Count >= limit; }
	}

	public class HardwareShareManager
	{
		private const int SUCCESS_SHARE_STEP = 5;
		private const int FAIL_SHARE_COUNT = 3;

		public bool IsActivated = true;
		public bool IsNoMoreMoveClear { get; private set; }

		/// <summary>
		/// Success counters fire every 5 wins in a row and fail counters from the 3rd loss in a
		/// row, each mode (normal, champ, treasure) counting on its own.
		/// </summary>
		public readonly StreakCounter NormalSuccess = new StreakCounter(SUCCESS_SHARE_STEP);
		public readonly StreakCounter NormalFail = new StreakCounter(FAIL_SHARE_COUNT);
		public readonly StreakCounter ChampSuccess = new StreakCounter(SUCCESS_SHARE_STEP);
		public readonly StreakCounter ChampFail = new StreakCounter(FAIL_SHARE_COUNT);
		public readonly StreakCounter TreasureSuccess = new StreakCounter(SUCCESS_SHARE_STEP);
		public readonly StreakCounter TreasureFail = new StreakCounter(FAIL_SHARE_COUNT);

		public void IncreaseNormalSuccessCount() { NormalSuccess.Increase(); }
		public void IncreaseNormalFailCount() { NormalFail.Increase(); }
		public void IncreaseTreasureSuccessCount() { TreasureSuccess.Increase(); }
		public void IncreaseTreasureFailCount() { TreasureFail.Increase(); }

		public void SetNoMoreMoveClear(bool isNoMoreMove)
		{
			IsNoMoreMoveClear = isNoMoreMove;
		}
	}

	/// <summary>
	/// One instance of each helper lives as long as the singleton, so the streaks carry across
	/// stages until they are reset.
	/// </summary>
	public readonly HardwareShareManager hwShareManager = new HardwareShareManager();
	public readonly InGameBoosterAdManager ingameAdBoosterManager = new InGameBoosterAdManager();
}
