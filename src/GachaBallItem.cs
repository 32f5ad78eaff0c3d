using UnityEngine;
using UnityEngine.UI;

/// <summary>An opened gacha capsule: the capsule picture, the reward's icon and its count.</summary>
public class GachaBallItem : MonoBehaviour
{
	public Image imgBall;
	public Sprite[] ballSprites;
	public Image imgReward;
	public Sprite[] rewardSprites;		// indexed by reward id
	public Text txtCount;

	public void SetBallItem(int rewardId, int rewardCount, int ballImageIdx)
	{
		if (ballImageIdx >= 0 && ballImageIdx < ballSprites.Length)
			imgBall.sprite = ballSprites[ballImageIdx];
		if (rewardId >= 0 && rewardId < rewardSprites.Length)
			imgReward.sprite = rewardSprites[rewardId];
		txtCount.text = "x" + rewardCount;
	}
}
