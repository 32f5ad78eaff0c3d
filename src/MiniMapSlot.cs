/*
 * One mini map row: it shows a stage number with gold and crystal counts out of 15 and toggles
 * frames by comparing its stage with the player's last stage. A tap is forwarded to
 * MiniMap.OnSlotMoveToClick with the stored stage.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniMapSlot : MonoBehaviour
{
    private int stage;
    public Text txtStage;
    public Text txtGold;
    public Text txtCrystal;

    [SerializeField]
    private GameObject goCurrentFrame;
    [SerializeField]
    private GameObject goLockFrame;

    //Complete Icon
    [SerializeField]
    private GameObject goCompleteIcon;

    public void Initialize(int _stage, int gold, int crystal, int playerLastStage)
    {
        stage = _stage;
        txtStage.text = string.Format("{0}", _stage);
        txtGold.text = string.Format("{0}/15", gold);
        txtCrystal.text = string.Format("{0}/15", crystal);

        // Locked when the stage lies above the player's, so a player at stage 3 sees stage 5
        // locked. The current frame shows only on equality, and the complete icon only when both
        // counts reach 15.
        bool bLocked = playerLastStage < _stage;
        goCurrentFrame.SetActive(_stage == playerLastStage);
        goLockFrame.SetActive(bLocked);

        goCompleteIcon.SetActive(gold == 15 && crystal == 15);
    }

    /// <summary>
    /// Refreshes only the lock frame; the texts and the other frames keep their Initialize values.
    /// </summary>
    public void UpdateLocked(int playerLastStage)
    {
        bool bLocked = playerLastStage < stage;
        goLockFrame.SetActive(bLocked);
    }

    public void OnMoveToClick() {
        Singleton<MiniMap>.Instance.OnSlotMoveToClick(stage);
    }
}
