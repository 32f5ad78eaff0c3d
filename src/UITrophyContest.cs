using UnityEngine;

/// <summary>The widgets of TrophyContestPopup (its panel; the popup drives it through its own fields).</summary>
public class UITrophyContest : MonoBehaviour
{
}
