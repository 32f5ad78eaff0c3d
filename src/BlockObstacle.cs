/*
 * Obstacle base class; Start resets local scale to one.
 */
using DG.Tweening;
using UnityEngine;

public class BlockObstacle : Block
{
	private void Start()
	{
		transform.localScale = new Vector3(1f, 1f, 1f);
	}
}
