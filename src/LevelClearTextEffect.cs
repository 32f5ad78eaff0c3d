/*
 * Plays the level-clear banner and dispatches COMPLETE when it ends. Play picks the normal banner
 * when moves remain and the super banner when none do. The normal banner slides in and out with a
 * DOTween sequence, while the super banner stays centered behind a blocker for a fixed delay.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;

public class LevelClearTextEffect : EventDispatcher
{
	[SerializeField] private GameObject NormalClear;
	[SerializeField] private GameObject SuperClear;

	[SerializeField] private GameObject Blocker;

	/// <summary>
	/// Both banners start hidden so only the one Play picks becomes visible.
	/// </summary>
	void Awake()
	{
		NormalClear.SetActive(false);
		SuperClear.SetActive(false);
	}

	public void Play()
	{
		AudioManager.StopAll();
		AudioManager.PlayBGM(SoundCommon.LEVEL_CLEAR_BGM, false);

		this.gameObject.SetActive(true);

		int moveCount = IngameDataStorage.Instance.moveCount.Value;

		if (moveCount > 0)
		{
			PlayNormalClear();
		}
		else
		{
			PlaySuperClear();
		}
	}


	public void PlayNormalClear()
	{
		NormalClear.SetActive(true);

		this.transform.localPosition = new Vector3(0, 800, 0);

		Sequence seq = DOTween.Sequence();
		seq.Append(this.transform.DOLocalMoveY(0, 0.5f, false));
		// SetDelay(1) holds the banner at center for one second, so the whole sequence takes about
		// two seconds.
		seq.Append(this.transform.DOLocalMoveY(-800, 0.5f, false).SetDelay(1));
		seq.OnComplete(() =>
		{
			this.gameObject.SetActive(false);
            NormalClear.SetActive(false);

			DispatchEvent(COMPLETE);
		});

		AudioManager.PlayEffect(SoundCommon.LEVEL_CLEAR, false);
	}

	public void PlaySuperClear()
	{
		Blocker.SetActive(true);

		SuperClear.SetActive(true);
		this.transform.localPosition = Vector3.zero;

		Observable.Timer(System.TimeSpan.FromSeconds(2.5f)).Subscribe(
			_ =>
			{
				this.gameObject.SetActive(false);
				SuperClear.SetActive(false);

				Blocker.SetActive(false);

				DispatchEvent(COMPLETE);
			}
		).AddTo(this);

		AudioManager.PlayEffect(SoundCommon.LEVEL_SUPER_CLEAR, false);
	}
}
