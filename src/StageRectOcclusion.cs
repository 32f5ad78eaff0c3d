/*
 * Maps the vertical offset of a scroll view's content to stage numbers, where each stage is 2048
 * units tall, and moves the content between stages. Init must run first, because it captures the
 * scroll rect and its children and starts a per-frame loop that glides the content toward a
 * target. ScrollToStage and ScrollToClosestStage set that target. The drag handlers cancel the
 * glide and re-read the stage when the drag ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using Dorteria.UnityEngine.UI.Ext;
using BW;
using UniRx;
using DG.Tweening;

public class StageRectOcclusion : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
    public bool InitByUser;

	[UnityEngine.HideInInspector]
    public int fastSwipeThreshold = 100;

    private List<RectTransform> items = new List<RectTransform> ();
    private DynamicScrollRect _scrollRect;

    /// <summary>
    /// Height of one stage in content units. Both stage conversions divide or multiply by this
    /// value.
    /// </summary>
    private float _stageMinHeight = 2048f;
    private float _stageHeight = 2048f;

    private float _scrollStartPosition = 0f;
    private float lerpTime = 0;
	private bool _lerp = false;

    /// <summary>
    /// Destination of the current glide, read each frame by the update loop in Init.
    /// </summary>
    private Vector3 _lerpTarget = Vector3.zero;

    private Vector3 _startPosition = Vector3.zero;
    private Vector2 dragStartPosition = Vector2.zero;

    public static int MaxContentSize = 4;

    private readonly float CHAMP_LEAGUE_MOVE_TO_STAGE_FACTOR = 352f;
	public int CurrentStage = 0;

    public float transitionSpeed = 7.5f;

    // 스테이지별 주민별 레벨 조정
    private int[,] StageOffSetLevelY = new int[5,4]
        {
			{-281,-621,-993,-1369},
			{-315,-612,-917,-1265},
			{-286,-686,-949,-1254},
			{-260,-560,-956,-1304},
			{-100,-454,-812,-1172}
        };

    void Awake() 
    {
        if (InitByUser)
            return;
    }

    /// <summary>
    /// The level sets how many residents are shown. For example, level 20 gives (19 % 15) / 3 = 1,
    /// so the first column of the current stage's offset row is added. Levels 1 to 3 and 16 to 18
    /// give 0, so no offset is added.
    /// </summary>
    public void Init(int level)
    {
        if (this.GetComponent<ScrollRect>() != null)
        {
            _scrollRect = this.GetComponent<DynamicScrollRect>();

            for (int i = 0; i < _scrollRect.content.childCount; i++)
            {
                items.Add(_scrollRect.content.GetChild(i).GetComponent<RectTransform>());
            }

            _scrollRect.content.anchoredPosition = GetPositionFromStage(Singleton<StageManager>.Instance.UserCurrentStage);
            CurrentStage = GetStageFromPosition(_scrollRect.content.anchoredPosition);

            var userResidentCount = ((level - 1) % 15) / 3;

            if ( userResidentCount > 0)
                _scrollRect.content.anchoredPosition = new Vector2(_scrollRect.content.anchoredPosition.x, _scrollRect.content.anchoredPosition.y + StageOffSetLevelY[(CurrentStage - 1) % 5,userResidentCount - 1]);

            if (CurrentStage == GameGlobalData.VisibleMaxStage)
            {
                // Lowers the view by 352 units at the last visible stage, the same amount that
                // ScrollToStage subtracts there.
                _scrollRect.content.anchoredPosition = new Vector2(_scrollRect.content.anchoredPosition.x,_scrollRect.content.anchoredPosition.y - 202f - 150f );
            }

			Observable.EveryUpdate().
			Subscribe(position =>
			{
				// Reset while idle, so the fraction grows from zero over a glide; the glide eases
				// out and ends once the fraction reaches the snap point.
				if (!_lerp) lerpTime = 0;
				if (_lerp)
				{
					// At 60 fps each frame adds about 0.125, so the fraction reaches 0.9 on the
					// eighth frame. Each frame also lerps from the already-moved position, so the
					// motion eases out.
					lerpTime += Time.unscaledDeltaTime * transitionSpeed;
					lerpTime = Mathf.Min(1f, lerpTime);
					_scrollRect.content.anchoredPosition = Vector3.Lerp(_scrollRect.content.anchoredPosition, _lerpTarget, lerpTime);

					if (lerpTime >= 0.9f) {
						_scrollRect.content.anchoredPosition = _lerpTarget;
						_lerp = false;
						lerpTime = 0;
						if (this.GetCurrentStage() != null) {
							this.GetCurrentStage ().Refresh ();
						}
					}
				}
			})
				.AddTo(_scrollRect);
        }
        else
        {
            Debug.LogError("UI_ScrollRectOcclusion => No ScrollRect component found");   
        }
    }

    /// <summary>
    /// Rounds to the nearest stage boundary. With a start position of 0, y = -3000 gives
    /// round(-1.46) = -1, which is stage 2.
    /// </summary>
    public int GetStageFromPosition(Vector3 pos)
    {
        return (-(int)Mathf.Round((pos.y - _scrollStartPosition) / _stageMinHeight)) + 1;
    }

    public Vector3 GetPositionFromStage(int stage)
    {
        // Also stores the result in _stageHeight. Stage 3 gives -2048 * 2 = -4096.
        _stageHeight = -_stageMinHeight * (stage - 1);
        return new Vector3(_scrollRect.content.anchoredPosition.x, (_stageHeight + _scrollStartPosition), 0);
    }

    public void ScrollToClosestStage()
    {
        _lerp = true;
        CurrentStage = GetStageFromPosition(_scrollRect.content.anchoredPosition);

        _lerpTarget = GetPositionFromStage(CurrentStage);
    }

    /// <summary>
    /// Stage numbers outside 1 to VisibleMaxStage are ignored and the current glide is left
    /// unchanged.
    /// </summary>
    public void ScrollToStage(int stage) {
		Debug.Log ("ccc1");
        if (stage <= GameGlobalData.VisibleMaxStage && stage > 0)
        {
			Debug.Log ("ccc");
			_lerp = true;
			CurrentStage = stage;

			var target = GetPositionFromStage(CurrentStage);

			//챔리피리미어리그 보여줄때는 하나 내림
			if (stage == GameGlobalData.VisibleMaxStage) 
			{
				target.y = target.y - CHAMP_LEAGUE_MOVE_TO_STAGE_FACTOR;
			}

			_lerpTarget = target;
        }
    }

    /// <summary>
    /// Moves at once with no glide. The user's area comes from game level, so level 20 gives (19 /
    /// 15) + 1 = area 2.
    /// </summary>
    public void JumpToStage(int stage, bool isHome)
    {
		if (stage <= GameGlobalData.VisibleMaxStage && stage > 0)
		{
			_scrollRect.content.anchoredPosition = GetPositionFromStage(stage);
			CurrentStage = stage;
		}

		var userArea = (Singleton<NetworkManager>.Instance.userInfo.game_level - 1) / 15 + 1;

		//현재 스테이지랑 일치할때만 오프셋 조정
		if (userArea == stage)
		{
			if (isHome)
			{
				var userResidentCount = ((Singleton<NetworkManager>.Instance.userInfo.game_level - 1) % 15) / 3;

				if (userResidentCount > 0)
					_scrollRect.content.anchoredPosition = new Vector2(_scrollRect.content.anchoredPosition.x, _scrollRect.content.anchoredPosition.y + StageOffSetLevelY[(CurrentStage - 1) % 5,userResidentCount - 1]);
			}
		}
    }

    /// <summary>
    /// Dropping the glide on every drag frame keeps the loop from pulling the content back while
    /// the user moves it.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        StopLerp();
    }
		
    public void StopLerp()
    {
        _lerp = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragStartPosition = eventData.position;
        _startPosition = _scrollRect.content.anchoredPosition;
    }
		
    public void OnEndDrag(PointerEventData eventData)
    {
		// Records the stage nearest the release point but does not snap to it.
		CurrentStage = GetStageFromPosition(_scrollRect.content.anchoredPosition);
    }

    public Stage GetCurrentStage()
    {
        Stage stage = null;

        // Only active Stage children are searched. The method returns null when none has the stage
        // number at the current position.
        Stage[] stages = _scrollRect.content.GetComponentsInChildren<Stage>(false);
        for (int i = 0; i < stages.Length; i++)
        {
            if (stages[i].currentStageNumber.Equals(GetStageFromPosition(_scrollRect.content.anchoredPosition)))
            {
                stage = stages[i];
                break;
            }
        }
        return stage;
    }
}
