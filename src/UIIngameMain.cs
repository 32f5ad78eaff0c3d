/*
 * Forwards level start and level finish to the top controller first and then to the bottom
 * controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIngameMain : MonoBehaviour
{
    [SerializeField]
	private UIIngameTopController _uiTopController;

    [SerializeField]
	private UIIngameBottomController _uiBottomController;

    public void LevelStart()
    {
        _uiTopController.LevelStart();
        _uiBottomController.LevelStart();
    }

    public void LevelFinish()
    {
        _uiTopController.LevelFinish();
        _uiBottomController.LevelFinish();
    }
}
