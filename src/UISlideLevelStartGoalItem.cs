/*
 * Fills the level-start goal slots with each goal's block sprite and count, one slot per goal in
 * dictionary order.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class UISlideLevelStartGoalItem : MonoBehaviour {
    [SerializeField] private Text[] txtGoalAmouts;
    [SerializeField] private SpriteAtlas blockAtlas;

    [SerializeField] private List<Image> IconGoalList = new List<Image>();

    public void SetData(Dictionary<string, int> collectedGoals)
    {
        int currentItem = 0;

        foreach (var element in collectedGoals)
        {
            var blockname = element.Key;
            var collectMoveCount = element.Value;

            // Both collections need at least as many entries as there are goals; slots past the
            // last goal keep their previous sprite and text.
            IconGoalList[currentItem].sprite = blockAtlas.GetSprite(blockname);
            txtGoalAmouts[currentItem].text = collectMoveCount.ToString();

            currentItem++;
        }
    }

}
