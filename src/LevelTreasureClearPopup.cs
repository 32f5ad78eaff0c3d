/*
 * Declares an empty popup singleton with only a protected constructor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LevelTreasureClearPopup : PopupSingleton<LevelTreasureClearPopup>
{
	protected LevelTreasureClearPopup()
	{
	}
}
