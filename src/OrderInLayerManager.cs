/*
 * Singleton that reads sorting orders by key from the assigned OrderInLayerData asset. It also
 * passes order changes on to subscribed callbacks through a multicast delegate.
 */
using System;
using System.Linq;
using UnityEngine;

public class OrderInLayerManager : Singleton<OrderInLayerManager>
{
    protected OrderInLayerManager() { }

    public OrderInLayerData data;

    static Action<OrderKVP> vo;

    /// <summary>
    /// Starts with a no-op handler, so the delegate stays non-null even after every subscriber
    /// unsubscribes.
    /// </summary>
    public Action<OrderKVP> OnChangeSubscribes = (kvp) => { return; };

    public int GetOrderInLayer(string key)
    {
        // Returns -1 for an unknown key, and the first entry wins if keys repeat; data must be
        // assigned before this is called.
        var res = data.listOrders.FirstOrDefault(kvp => kvp.key == key);
        if (res == null)
            return -1;

        return res.order;
    }

    public void SubscribeOrderChanged(Action<OrderKVP> OnChange)
    {
        OnChangeSubscribes += OnChange;
    }

    public void UnsubscribeOrderChanged(Action<OrderKVP> OnChange)
    {
        OnChangeSubscribes -= OnChange;
    }

    // 오브젝트에서 order 변경할때 사용한다.
    public void UpdateLayer(OrderKVP kvp)
    {
        // The field is public and could be set to null, hence the check.
        if (OnChangeSubscribes != null)
            OnChangeSubscribes(kvp);
    }
}
