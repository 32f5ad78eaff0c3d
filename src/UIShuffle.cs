/*
 * Shuffle item slot; its whole behavior is inherited from UIHardItem.
 */
using Ingame;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIShuffle : UIHardItem
{
}
