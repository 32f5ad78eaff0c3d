/*
 * Declares a popup singleton type with no members of its own, so all of its behaviour comes from
 * PopupSingleton.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreasureRewardPopup : PopupSingleton<TreasureRewardPopup> {
}
