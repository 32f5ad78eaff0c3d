using UnityEngine;

/// <summary>Outline effect of the level ball's number text; drawn only while enabled (cleared levels).</summary>
public class BetterOutline : MonoBehaviour
{
	public Color effectColor = Color.black;
	public Vector2 effectDistance = new Vector2(1f, -1f);
}
