/*
 * Serializable pair of an iid and its item_cnt value.
 */
using UnityEngine;
using System;
using UniRx;

[System.Serializable]
public class MyItem
{
    public int iid;
    public int item_cnt;
}
