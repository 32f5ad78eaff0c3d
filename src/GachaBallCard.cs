using UnityEngine;

/// <summary>Idle capsule card of the gacha background; the card face shows only when set active.</summary>
public class GachaBallCard : MonoBehaviour
{
	public GameObject card;

	public void SetActiveCard(bool active)
	{
		card.SetActive(active);
	}
}
