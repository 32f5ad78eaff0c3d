/*
 * Wraps PathologicalGames' PoolManager to spawn and despawn block and effect transforms by prefab
 * name from two pools named in GameDefine. Each call looks its pool up by name. CreateBlockPool
 * and CreateEffectPool build those pools from the block spec and effect databases. They parent
 * each pool's group under this object and register each distinct prefab name once with a preload
 * count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class HSPoolManager : Singleton<HSPoolManager>
{
	[SerializeField]
	private BlockSpecDB _blockSpecDB;

	[SerializeField]
	private EffectDB	_effectDB;

	private SpawnPool effectPool;
	


	private void Awake()
	{
		DebugX.Log("ScoreManager Awake");
	}

	public	Transform	GetBlock( string prefabName )
	{
		Transform block =  PoolManager.Pools[GameDefine.BLOCK_POOL_NAME].Spawn(prefabName);

		return block;
	}

	public void ReturnBlock(Block block)
	{
		SpawnPool pool = PoolManager.Pools[GameDefine.BLOCK_POOL_NAME];

        // Despawning with pool.group as the parent puts the returned instance back under the
        // pool's group transform.
        pool.Despawn(block.transform, pool.group);
        DebugX.Log("블럭 리턴" + pool.group);
    }

	public	Transform	GetEffect( string prefabName )
	{
		Transform effect = PoolManager.Pools[GameDefine.EFFECT_POOL_NAME].Spawn(prefabName);
		return effect;
	}

	public void ReturnEffect(GameObject effect)
	{
		if(effect.name == "FX_BlockWxWAction(Clone)001")
		{
			DebugX.Log("asdgasg");
		}
		SpawnPool pool = PoolManager.Pools[GameDefine.EFFECT_POOL_NAME];

		// Same despawn as for blocks, but into the effect pool, so the object must have come from
		// that pool.
		pool.Despawn(effect.transform, pool.group);
	}

	void CreateBlockPool()
	{
		effectPool = PoolManager.Pools.Create(GameDefine.BLOCK_POOL_NAME);
		effectPool.group.parent = this.transform;

		// Entries are deduplicated by transform name, so several specs sharing one prefab yield a
		// single PrefabPool.
		List<string> existList = new List<string>();
		foreach (var blockSpec in _blockSpecDB.blockSpecList)
		{
			Transform blockObject = blockSpec.prefab.transform;

			if (!existList.Contains(blockObject.name))
			{
				PrefabPool prefabPool = new PrefabPool(blockObject);
					// preload count는 Iconback에 따라 달라져서 개별로 계산해줘야함 엔진개발자와 확인한 내용
				if ( blockSpec.prefab.name == "GeneralBlock" )	prefabPool.preloadAmount = 70;
				else											prefabPool.preloadAmount = 5;
				effectPool.CreatePrefabPool(prefabPool);
				existList.Add(blockObject.name);
			}
		}
	}

	void CreateEffectPool()
	{
		effectPool = PoolManager.Pools.Create(GameDefine.EFFECT_POOL_NAME);
		effectPool.group.parent = this.transform;

		List<string> existList = new List<string>();
		foreach (var effectPrefab in _effectDB.effectPrefabList)
		{
			Transform effectObject = effectPrefab.transform;

			if (!existList.Contains(effectObject.name))
			{
				PrefabPool prefabPool = new PrefabPool(effectObject);
				prefabPool.preloadAmount = 5;
				// FX_Block preloads 18 instances instead of the 5 used for every other effect.
				if(effectObject.name== "FX_Block")
                {
					prefabPool.preloadAmount = 18;
				}
				effectPool.CreatePrefabPool(prefabPool);
				existList.Add(effectObject.name);
			}
		}
	}
}
