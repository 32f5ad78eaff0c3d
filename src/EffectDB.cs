using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every effect prefab that goes into the effect pool.
/// </summary>
public class EffectDB : ScriptableObject
{
	public List<GameObject> effectPrefabList = new List<GameObject>();
}
