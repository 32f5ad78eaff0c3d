/*
 * Fills goal slots in a continue popup with each goal's block sprite and a clear or not-clear
 * mark. Show hides every mark, and SetData then marks each goal in the dictionary's enumeration
 * order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;


public class UIContinuePopUpGoalItem : MonoBehaviour {
    [SerializeField] private SpriteAtlas blockAtlas;

    [SerializeField] private List<Image> IconGoalList = new List<Image>();
    [SerializeField] private List<Image> IconClearList = new List<Image>();
    [SerializeField] private List<Image> IconUnClearList = new List<Image>();


    public void Show()
    {
        foreach (var item in IconClearList)
        {
            item.enabled = false;
        }

        foreach (var item in IconUnClearList)
        {
            item.enabled = false;
        }
    }

	public void SetData(Dictionary<string, int> collectedGoals)
    {
	    int currentItem = 0;

	    foreach (var element in collectedGoals)
	    {
	        var blockname = element.Key;
		    var collectMoveCount = element.Value;

			IconGoalList[currentItem].sprite = blockAtlas.GetSprite(blockname);

			// A positive value shows the not-clear mark, and zero or less shows the clear mark:
			// {"b1":0,"opb":3} marks slot 0 clear and slot 1 not clear. Each list needs at least
			// as many entries as there are goals.
			if (collectMoveCount > 0 )
            {
				IconClearList[currentItem].enabled = false;
				IconUnClearList[currentItem].enabled = true;
            }
			else
            {
				IconClearList[currentItem].enabled = true;
				IconUnClearList[currentItem].enabled = false;
            }
			
			currentItem++;
		}
    }

}
