/*
 * Hands out effect instances from HSPoolManager's effect pool and records each one in a list of
 * active effects. The prefab name is either given directly or read from the block spec for a block
 * code. ReturnEffect calls the object's Effector.OnToPool if it has one, despawns the object and
 * drops it from the list. LevelFinish despawns everything still in the list at once, and
 * NoRemainEffect reports whether the list is empty. GetTestEffect instead instantiates its prefab
 * directly and does not track the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectFactory : Singleton<EffectFactory> {
	private List<GameObject>	_activatedEffect	= new List<GameObject>();
	[SerializeField]
	private BlockSpecDB		blockSpecDB		= null;
	[SerializeField]
	private GameObject		effectTestPrefab	= null;
	[SerializeField]
	public GameObject	ufoBlockVibratePrefab = null;
	[SerializeField]
	public GameObject	ufoBlockLInePrefab	= null;
	[SerializeField]
	public GameObject	ufoX2Prefab = null;
	
	/// <summary>
	/// Cached in Awake. The block-code getters, ReturnEffect and LevelFinish use this field, so
	/// they depend on Awake having run; GetEffectByName fetches the singleton itself.
	/// </summary>
	private HSPoolManager		_poolManager	= null;

	private void		Awake()
	{
		_poolManager		= Singleton<HSPoolManager>.Instance;
	}



	public Transform	GetEffectByName( string name )
	{
		Transform	effect		= Singleton<HSPoolManager>.Instance.GetEffect( name );
		_activatedEffect.Add( effect.gameObject );
		return effect;
	}

	public GameObject	GetTestEffect()
	{
		GameObject	 effect	= GameObject.Instantiate( effectTestPrefab );
		return effect;
	}

	public GameObject	GetBlockBreakEffect( string code )
	{
		// Only the spec prefab's name is used. The pool spawns by name, so the effect pool must
		// hold a prefab with exactly that name.
		String prefabName = blockSpecDB.getBlockSpec(code).breakEffectPrefab.name;
        GameObject effect = _poolManager.GetEffect(prefabName).gameObject;
        Effector effector = effect.GetComponent<Effector>();
		_activatedEffect.Add( effect );

		return effect;
	}

	public Animator GetSpecialBlockCreateEffect(string code)
	{
		var prefab = blockSpecDB.getBlockSpec(code).createEffectPrefab;
		string prefabName = prefab.name;
		GameObject effect = _poolManager.GetEffect(prefabName).gameObject;
		// Returns whatever Animator the spawned object carries, or null if it has none; the object
		// is tracked in either case.
		Animator animator = effect.GetComponent<Animator>();
		_activatedEffect.Add(effect);
		return animator;
	}
	public GameObject GetSpecialBlockRunEffect(string code)
	{
		var prefab = blockSpecDB.getBlockSpec(code).RunEffectPrefab;
		GameObject effect = _poolManager.GetEffect(prefab.name).gameObject;
		_activatedEffect.Add(effect);
		return effect;
	}

	public	void	ReturnEffect( GameObject effect )
	{
		Effector effector = effect.GetComponent<Effector>();
		if (effector != null)
			effector.OnToPool();
		_poolManager.ReturnEffect( effect );
		// Remove drops only the first matching entry and leaves the list unchanged for an object
		// it never tracked.
		_activatedEffect.Remove( effect );
	}
	public	bool	NoRemainEffect {
		get {
			return _activatedEffect.Count == 0;
		}
	}


	/// <summary>
	/// Despawns the effects still active and clears the tracking list.
	/// </summary>
	public	void	LevelFinish()
	{
		foreach (GameObject effect in _activatedEffect) {

			_poolManager.ReturnEffect( effect );
		}
		_activatedEffect.Clear();
	}
}
