/*
 * Sets up the top bar at level start: binds the move counter text and starts the goal and score
 * views. LevelFinish only tells the goal view to finish.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
///<summary>
/// 게임 상단 버튼 및 알림 관리해 줍니다.
///</summary>
public class UIIngameTopController : MonoBehaviour
{
	[SerializeField]
	private Text txtMove;

	[SerializeField]
	private Text txtLevel;

    [SerializeField]
	private  UIIngameTopGoal  goal;

    [SerializeField]
	private UIIngameTopScore  score;

	private IngameDataStorage _ingameDataStorage;

    public void LevelStart()
    {
		_ingameDataStorage = Singleton<IngameDataStorage>.Instance;

		SetMove();
        SetGoals();
        SetScore();
	}

    private void SetLevel()
    {
        int lv = _ingameDataStorage.loadedLevelData.gid;

        string txt = LocaleManager.Instance.GetStr("Popup_Title_Level_Info");
        txtLevel.text = string.Format(txt, lv);
    }

    private void SetMove()
    {
		// ReactiveProperty pushes its current value on subscribe, so the text is set at once and
		// then on each change. AddTo ends the subscription when this object is destroyed, and
		// another LevelStart adds a second subscription.
		_ingameDataStorage.moveCount.Subscribe(
            move => { txtMove.text = move.ToString(); }
		).AddTo(this);
    }

    private void SetGoals()
    {
        goal.LevelStart();
    }

    private void SetScore()
    {
        score.LevelStart();
    }

    public void LevelFinish()
    {
        goal.LevelFinish();
    }
}
