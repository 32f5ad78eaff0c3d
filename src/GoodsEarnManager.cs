/*
 * Plays the animation of reward goods flying from one point to another and keeps track of the
 * goods it spawned so they can be cancelled. ShowEarnEffect picks the path for a goods type: coin,
 * heart and medal take a prefab path, and every other type takes a sprite path that draws its
 * image from ImageManager.earnItemImage. Both paths stop the previous spawning coroutine, turn the
 * total time into a per-item interval and start a coroutine that takes items from the goods pool
 * one after another. Both coroutines clear and refill listSpawnedGoods, which CancelEarnEffect
 * walks. GetTotalEmissionTime gives callers a total time that grows with the item count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using UnityEngine;

public class GoodsEarnManager : Singleton<GoodsEarnManager>
{
    protected GoodsEarnManager() { } // guarantee this will be always a singleton only - can't use the constructor!.

    /// <summary>
    /// Handle of the latest spawning coroutine, shared by the prefab and sprite paths, so starting
    /// either path or cancelling halts any spawning still running.
    /// </summary>
    Coroutine coroutineEffect;

    /// <summary>
    /// Goods spawned by the most recent run, cleared when each coroutine starts, so
    /// CancelEarnEffect reaches only the latest batch.
    /// </summary>
    List<Goods> listSpawnedGoods = new List<Goods>();

    public float GetTotalEmissionTime(int count)
    {
        // Allows 10 ms per item, clamped to between 0.1 and 0.3 seconds; for example 5 items give
        // 0.05, which is raised to 0.1, 20 items give 0.2, and 50 items give 0.5, which is lowered
        // to 0.3.
        float emissionTime = count * 0.01f;

        if (emissionTime < 0.1f)
        {
            emissionTime = 0.1f;
        }
        else if (emissionTime > 0.3f)
        {
            emissionTime = 0.3f;
        }

        return emissionTime;
    }

    public void ShowEarnEffect(Transform itemParent, Goods.Type type, int count, float scale, Vector3 from, Vector3 to, float totalEmissionTime, float moveAroundSpeed = 0.15f, float moveToSpeed = 1f)
    {
        // Only the listed tool types get this sound callback, and it is passed on only in the
        // default branch below.
        System.Action onAquire = null;

        //각각 커스텀 이펙트
        if (type == Goods.Type.NET_GUN
            || type == Goods.Type.SAND_SHOVEL
            || type == Goods.Type.CROSS_DART
            || type == Goods.Type.PUNCH_GUN
            || type == Goods.Type.UFO
            || type == Goods.Type.TURTLE
            || type == Goods.Type.MOVE_3)
        {
            onAquire = () =>
            {
                PlayAquireSound(SoundCommon.GET_LIFE_UI);
            };
        }

        switch (type)
        {
            // Coin, heart and medal use prefabs that pick their own acquire sounds in
            // earnEffectPrefab, so onAquire is not passed to them.
            case Goods.Type.COIN:
                ShowEarnEffectPrefab(itemParent, GameConstant.GOODS_PREFAB_COIN, count, scale, from, to, totalEmissionTime, moveAroundSpeed, moveToSpeed);
                break;
            case Goods.Type.HEART:
                ShowEarnEffectPrefab(itemParent, GameConstant.GOODS_PREFAB_HEART, count, scale, from, to, totalEmissionTime, moveAroundSpeed, moveToSpeed);
                break;
            case Goods.Type.MEDAL:
                ShowEarnEffectPrefab(itemParent, GameConstant.GOODS_PREFAB_MEDAL, count, scale, from, to, totalEmissionTime, moveAroundSpeed, moveToSpeed);
                break;
            default:
                // The sprite is chosen by the enum's integer value, so the order of earnItemImage
                // must follow Goods.Type.
                ShowEarnEffect(itemParent, ImageManager.Instance.earnItemImage[(int)type], count, scale, from, to, totalEmissionTime, moveAroundSpeed, moveToSpeed, onAquire);
                break;
        }
    }

    public void ShowEarnEffectPrefab(Transform itemParent, string prefabName, int count, float scale, Vector3 from, Vector3 to, float totalEmissionTime, float moveAroundSpeed = 0.15f, float moveToSpeed = 1f)
    {
        if (coroutineEffect != null)
        {
            StopCoroutine(coroutineEffect);
        }

        // Per-item interval; for example 0.3 seconds over 100 items gives 0.003 seconds, which
        // earnEffectPrefab then batches.
        var emissionTime = totalEmissionTime / (float)count;

        coroutineEffect = StartCoroutine(earnEffectPrefab(itemParent, prefabName, count, scale, emissionTime, from, to, moveAroundSpeed, moveToSpeed));
    }

    IEnumerator earnEffectPrefab(Transform itemParent, string prefabName, int count, float scale, float emissionTime, Vector3 from, Vector3 to, float moveAroundSpeed, float moveToSpeed)
    {
        int spawnPerLoop = 1;

        // An interval under 10 ms is replaced by several spawns per wait. For example, 0.003
        // seconds gives (int)(0.01 / 0.003) = 3, so the coroutine waits 0.003 seconds after every
        // third item.
        if (emissionTime < 0.01f)
        {
            spawnPerLoop = (int)(0.01f / emissionTime);

            if (spawnPerLoop < 0)
            {
                spawnPerLoop = 1;
            }
        }

        // One wait object is reused for every pause.
        var wait = new WaitForSeconds(emissionTime);

        listSpawnedGoods.Clear();

        var spawned = spawnPerLoop;
        for (int i = 0; i < count; i++)
        {
            var item = PoolManager.Pools[GameConstant.POOL_GOODS].Spawn(prefabName);
            item.SetParent(itemParent);
            item.localScale = Vector3.one * scale;

            var goods = item.GetComponent<Goods>();
            // Item i is shifted i units along z at both ends of its flight, so successive items
            // sit at different depths.
            var vecDepth = Vector3.forward * (1.0f * i);

            // In the lobby, each heart's Canvas uses its own sorting order instead of its
            // parent's.
            if (prefabName.Equals(GameConstant.GOODS_PREFAB_HEART) && GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                var canvas = item.GetComponent<Canvas>();
                canvas.overrideSorting = true;
            }

            // The callback is handed to the item. When it runs, it spawns an acquire effect and
            // reacts according to the goods kind.
            goods.ShowEarnEffect(from + vecDepth, to + vecDepth, moveAroundSpeed, moveToSpeed, LocalDataManager.Instance.var.EarnAroundRadius, () =>
            {
                var prefabNameAquire = GameConstant.GOODS_PREFAB_ACQUIRE;

                // The in-game scene uses the ACQUIRE_S variant of the acquire effect instead of
                // the default one.
                if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                {
                    prefabNameAquire = GameConstant.GOODS_PREFAB_ACQUIRE_S;
                }

                var itemEffect = PoolManager.Pools[GameConstant.POOL_GOODS].Spawn(prefabNameAquire);
                itemEffect.SetParent(itemParent);
                // The acquire effect sits at the plain target, without the item's depth offset.
                itemEffect.position = to;

                // Each prefab kind plays its own sound, and in the lobby it pulses the matching
                // counter's alpha in and then out.
                if (prefabName.Equals(GameConstant.GOODS_PREFAB_HEART))
                {
                    PlayAquireSound(SoundCommon.GET_LIFE_UI);
                    if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                    {
                        Lobby.Instance.HeartAlphaInEffect(LocalDataManager.Instance.var.EarnHeartAlpha);
                        Lobby.Instance.HeartAlphaOutEffect();
                    }
                    else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                    {

                    }
                }
                else if (prefabName.Equals(GameConstant.GOODS_PREFAB_COIN))
                {
                    PlayAquireSound(SoundCommon.GET_COIN_UI);
                    if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                    {
                        Lobby.Instance.CoinAlphaInEffect(LocalDataManager.Instance.var.EarnCoinAlpha);
                        Lobby.Instance.CoinAlphaOutEffect();
                    }
                    else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                    {

                    }
                }
                else if (prefabName.Equals(GameConstant.GOODS_PREFAB_MEDAL))
                {
                    PlayAquireSound(SoundCommon.GET_MEDAL_UI);
                    if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                    {
                        Lobby.Instance.MedalAlphaInEffect(LocalDataManager.Instance.var.EarnMedalAlpha);
                        Lobby.Instance.MedalAlphaOutEffect();
                    }
                    else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                    {

                    }
                }
            });
            listSpawnedGoods.Add(goods);

            // This counts down the spawns left in the current batch and pauses only when the batch
            // is used up.
            spawned -= 1;
            if (spawned <= 0)
            {
                yield return wait;
                spawned = spawnPerLoop;
            }
        }
    }

    private void PlayAquireSound(string soundID)
    {
        AudioManager.PlayEffect(soundID, false);
    }

    public void ShowEarnEffect(Transform itemParent, Sprite sprite, int count, float scale, Vector3 from, Vector3 to, float totalEmissionTime, float moveAroundSpeed = 0.15f, float moveToSpeed = 1f, System.Action OnAquire = null)
    {
        if (coroutineEffect != null)
        {
            StopCoroutine(coroutineEffect);
        }

        // Same interval split as the prefab path, but earnEffect does no batching, so it waits
        // once after every item however short the interval is.
        var emissionTime = totalEmissionTime / (float)count;

        coroutineEffect = StartCoroutine(earnEffect(itemParent, sprite, count, scale, emissionTime, from, to, moveAroundSpeed, moveToSpeed, OnAquire));
    }

    public void CancelEarnEffect()
    {
        if (coroutineEffect != null)
        {
            StopCoroutine(coroutineEffect);
        }

        // Only goods that still exist and are active get Cancel, so items already destroyed or
        // deactivated are skipped.
        foreach (var goods in listSpawnedGoods)
        {
            if (goods != null && goods.gameObject.activeSelf)
            {
                goods.Cancel();
            }
        }
    }

    IEnumerator earnEffect(Transform itemParent, Sprite sprite, int count, float scale, float emissionTime, Vector3 from, Vector3 to, float moveAroundSpeed, float moveToSpeed, System.Action OnAquire)
    {
        // If count is zero, the loop below spawns nothing and only the list is cleared.
        var wait = new WaitForSeconds(emissionTime);

        listSpawnedGoods.Clear();

        for (var i = 0; i < count; i++)
        {
            // Every item comes from the one generic goods prefab, and the passed sprite and the
            // same OnAquire callback are handed to every item.
            Transform item = PoolManager.Pools[GameConstant.POOL_GOODS].Spawn(GameConstant.PREFAB_GOODS);
            item.SetParent(itemParent);
            item.localScale = Vector3.one * scale;

            var goods = item.GetComponent<Goods>();

            goods.ShowEarnEffect(sprite, from, to, moveAroundSpeed, moveToSpeed, OnAquire);
            listSpawnedGoods.Add(goods);

            yield return wait;
        }
    }
}
