/*
 * Lets Unity serialize an int-to-GameObject dictionary in the inspector.
 */
using UnityEngine;
using RotaryHeart.Lib.SerializableDictionary;


[System.Serializable]
public class IntGameObjectDictionary : SerializableDictionaryBase<int, GameObject> { }
