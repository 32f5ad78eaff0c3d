/*
 * Shows the level's collect goals. LevelStart fills slots in the enumeration order of
 * collectGoals, maps each goal key to its count text and check icon, and records the icon's world
 * position in a static table shared by all instances. UpdateDisplay relies on those mappings: it
 * rewrites the counts and, once a goal reaches 0 or less, hides its count and shows the check
 * icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.U2D;

public class UIIngameTopGoalItem : MonoBehaviour
{
	#region Member Variables
	/// <summary>
	/// Cleared at each LevelStart.
	/// </summary>
	public static Dictionary<string,Vector2> goalItemPos = new Dictionary<string, Vector2>();
	
	[SerializeField] Image[] blockIcons;
	[SerializeField] Image[] successCheckIcon;
	[SerializeField] Text[] txtGoalAmouts;

	[SerializeField] SpriteAtlas blockAtlas;

	Dictionary<string , Image> _dicGoalSuccessIcon = new Dictionary<string, Image>();
	Dictionary<string , Text> _dicGoalAmountText = new Dictionary<string, Text>();
	#endregion

	public void LevelStart()
	{
		goalItemPos.Clear();

		Dictionary<string, int> goalCollect = Singleton<IngameDataStorage>.Instance.collectGoals;

		Dictionary<string,int>.KeyCollection keys = goalCollect.Keys;
		int i = 0;
		// More goal keys than slots throws an index error on the arrays.
		foreach(string key in keys)
		{
			blockIcons[i].sprite = blockAtlas.GetSprite(key);
			blockIcons[i].SetNativeSize();
			txtGoalAmouts[i].text = goalCollect[key].ToString();
			txtGoalAmouts[i].gameObject.SetActive(true);

			_dicGoalAmountText[key] = txtGoalAmouts[i];
			goalItemPos[key] = blockIcons[i].transform.position;
			successCheckIcon[i].gameObject.SetActive(false);
			_dicGoalSuccessIcon[key] = successCheckIcon[i];
			i++;
		}
	}

	public void UpdateDisplay()
	{
		Dictionary<string, int> goalCollect = Singleton<IngameDataStorage>.Instance.collectGoals;
		Dictionary<string,int>.KeyCollection keys = goalCollect.Keys;
		foreach(string key in keys)
		{
			_dicGoalAmountText[key].text = goalCollect[key].ToString();
			if(goalCollect[key] <= 0)
			{
				GameObject icon = _dicGoalSuccessIcon[key].gameObject;

				// The active check makes the swap happen once per goal.
				if(icon.activeSelf == false)
				{
					icon.SetActive(true);
					_dicGoalAmountText[key].gameObject.SetActive(false);
				}
			}
		}
	}


	public void LevelFinish()
	{
	}
}
