/*
 * Animates one pooled pickup: Begin places it at the start, then a coroutine lerps it to a random
 * point on a circle around the start and on to the target, runs the arrival callback and despawns
 * it to the goods pool. The running coroutine is kept in moving so a new start or Cancel stops the
 * old flight first; Cancel despawns without calling back.
 */
using System;
using System.Collections;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 획득 연출 하나: 시작점에서 주변 한 점으로 흩어졌다가 목표로 날아가 도착 콜백을 부르고 풀로 돌아간다.
/// </summary>
public class Goods : MonoBehaviour
{
	// 값은 아이템 iid 와 같다 (COIN, HEART, MEDAL 은 전용 프리팹)
	public enum Type
	{
		NONE = 0,
		HEART = 1,
		PUNCH_GUN = 2,
		SAND_SHOVEL = 3,
		CROSS_DART = 4,
		NET_GUN = 5,
		UFO = 6,
		TURTLE = 7,
		MOVE_3 = 8,
		COIN = 9,
		MEDAL = 10,
		SCISSORS = 15,
	}

	private const float DEFAULT_AROUND_RADIUS = 1f;

	private Coroutine moving;

	public void ShowEarnEffect(Vector3 from, Vector3 to, float moveAroundSpeed, float moveToSpeed, float aroundRadius, Action OnArrive)
	{
		Begin(from, AroundPoint(from, aroundRadius), to, moveAroundSpeed, moveToSpeed, OnArrive);
	}

	public void ShowEarnEffect(Sprite sprite, Vector3 from, Vector3 to, float moveAroundSpeed, float moveToSpeed, Action OnArrive)
	{
		Image image = GetComponentInChildren<Image>();
		if (image != null)
			image.sprite = sprite;
		Begin(from, AroundPoint(from, DEFAULT_AROUND_RADIUS), to, moveAroundSpeed, moveToSpeed, OnArrive);
	}

	/// <summary>도착 콜백 없이 멈추고 풀로 돌려보낸다</summary>
	public void Cancel()
	{
		if (moving != null)
			StopCoroutine(moving);
		moving = null;
		Despawn();
	}

	private static Vector3 AroundPoint(Vector3 center, float radius)
	{
		// Angle in radians over the full circle; the offset stays in x and y, so z is kept.
		double angle = UnityEngine.Random.Range(0f, 6.2831855f);
		return center + new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f) * radius;
	}

	private void Begin(Vector3 from, Vector3 around, Vector3 to, float aroundTime, float toTime, Action OnArrive)
	{
		// Starting again stops the earlier flight, whose OnArrive then never runs.
		if (moving != null)
			StopCoroutine(moving);
		transform.position = from;
		moving = StartCoroutine(Move(around, to, aroundTime, toTime, OnArrive));
	}

	private IEnumerator Move(Vector3 around, Vector3 to, float aroundTime, float toTime, Action OnArrive)
	{
		yield return MoveTo(around, aroundTime);
		yield return MoveTo(to, toTime);
		// Cleared before OnArrive, so a later Cancel does not stop the finished coroutine.
		moving = null;
		if (OnArrive != null)
			OnArrive();
		Despawn();
	}

	private IEnumerator MoveTo(Vector3 target, float duration)
	{
		Vector3 start = transform.position;
		// Advances by frame time, so the last frame usually stops short of t = 1 and the
		// assignment after the loop snaps to the target; a duration of 0 or less skips the loop
		// and snaps at once.
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			transform.position = Vector3.Lerp(start, target, t / duration);
			yield return null;
		}
		transform.position = target;
	}

	private void Despawn()
	{
		PoolManager.Pools[GameConstant.POOL_GOODS].Despawn(transform);
	}
}
