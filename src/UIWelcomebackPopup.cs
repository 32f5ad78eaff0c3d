using UnityEngine;
using UnityEngine.UI;

/// <summary>The widgets of the welcome-back popup: the claim button and where the reward coins fly from.</summary>
public class UIWelcomebackPopup : MonoBehaviour
{
	public Button BtnClaim;
	public Transform rewardPivot;

	public Vector3 RewardPosition
	{
		get { return rewardPivot != null ? rewardPivot.position : BtnClaim.transform.position; }
	}
}
