/*
 * Starts each hard item and the pause button at level start, and opens the option popup from the
 * pause button.
 */
using UnityEngine;

public class UIIngameBottomController : MonoBehaviour {

    [SerializeField]
    private UIHardItem[] uIHardItems;

    [SerializeField]
    private GameObject btnPause;

    public void LevelStart()
    {
        for (int i = 0; i < uIHardItems.Length; ++i)
        {
            uIHardItems[i].LevelStart();
        }

        btnPause.SetActive(true);
        int gamelevel = NetworkManager.Instance.userInfo.game_level;
        // The pause button is hidden while the player's game level is below 5: level 4 hides it
        // and level 5 shows it.
        if (gamelevel < 5)
        {
            btnPause.SetActive(false);
        }
    }

    public void BtnPauseHandler()
    {
        INPUT_STATE currentState = GameManager.Instance.getController<InputController>().CurrentState;
        // The popup opens only when the input state is neither FINALE nor NONE and the current
        // turn has completed.
        if (!(currentState == INPUT_STATE.FINALE || currentState == INPUT_STATE.NONE || !TurnCompleteController.IS_TURN_COMPLETE))
        {
            PopupSingleton<InGameOptionPopup>.Instance.ShowPopup();
        }
    }

    public void LevelFinish()
    {
        
    }

}
