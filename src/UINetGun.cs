/*
 * Net gun item slot whose whole behavior is inherited from UIHardItem.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class UINetGun : UIHardItem
{
}
