/*
 * Dart item slot whose whole behavior is inherited from UIHardItem.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIDart : UIHardItem
{

}
