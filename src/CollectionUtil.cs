using System.Collections.Generic;

/// <summary>
/// List helpers, callable as extension methods or statically.
/// </summary>
public static class CollectionUtil
{
	/// <summary>
	/// Fisher-Yates shuffle in place, using UnityEngine.Random.
	/// </summary>
	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	public static void AddUnique<T>(this List<T> list, T item)
	{
		if (!list.Contains(item))
		{
			list.Add(item);
		}
	}

	public static Queue<T> ListToQueue<T>(List<T> list)
	{
		return new Queue<T>(list);
	}
}
