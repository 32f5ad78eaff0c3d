/*
 * ScriptableObject asset that maps string keys to sorting-order values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OrderKVP
{
    public string key;
    public int order;
}

public class OrderInLayerData : ScriptableObject
{
    public List<OrderKVP> listOrders;
}
