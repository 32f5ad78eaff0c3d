/*
 * Punch gun item slot; its whole behavior is inherited from UIHardItem.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIPunchGun : UIHardItem
{
}
