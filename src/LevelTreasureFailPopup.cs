/*
 * Declares an empty popup singleton with only a protected constructor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LevelTreasureFailPopup : PopupSingleton<LevelTreasureFailPopup>
{
	protected LevelTreasureFailPopup()
	{
	}
}
