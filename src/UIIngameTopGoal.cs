/*
 * Shows the one goal panel that matches the level's goal count and forwards goal-display signals
 * to it. LevelStart picks the panel and adds the signal listener. LevelFinish finishes the panel
 * and removes that listener, so the two calls must come in pairs.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIngameTopGoal : MonoBehaviour {

    [SerializeField]
    public UIIngameTopGoalItem[] viewGoalItems;
	private IngameDataStorage _ingameDataStorage;

	private UIIngameTopGoalItem _activeGoalItem;

    public void LevelStart(){
		_ingameDataStorage = Singleton<IngameDataStorage>.Instance;
        SetActiveGoalItem();

        SignalManager<object>.AddListener ( SignalTypes.UPDATE_GOAL_BLOCK_DISPLAY, UpdateDisplay );	
	}

    private void SetActiveGoalItem()
    {
        var goals = _ingameDataStorage.goalBlocks;
        var goalKeys = goals.Keys;
        // The panel index is the goal count minus one, so three goals use viewGoalItems[2]; every
        // other panel is deactivated.
        int index = goalKeys.Count - 1;
        _activeGoalItem = viewGoalItems[index];

        _activeGoalItem.gameObject.SetActive(true);

        _activeGoalItem.LevelStart();

        for (int i = 0; i < viewGoalItems.Length; i++)
        {
            if (i != index)
            {
                var item = viewGoalItems[i];
                item.gameObject.SetActive(false);
            }
        }
    }

	public void UpdateDisplay(SignalData<object> data)
    {
        _activeGoalItem.UpdateDisplay();
    }

    public void LevelFinish()
    {
        _activeGoalItem.LevelFinish();

		SignalManager<object>.RemoveListener ( SignalTypes.UPDATE_GOAL_BLOCK_DISPLAY, UpdateDisplay );
	}
}
