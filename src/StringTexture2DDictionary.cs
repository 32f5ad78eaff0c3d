/*
 * Lets Unity serialize a string-to-Texture2D dictionary in the inspector.
 */
using UnityEngine;
using RotaryHeart.Lib.SerializableDictionary;


[System.Serializable]
public class StringTexture2DDictionary : SerializableDictionaryBase<string, Texture2D> { }
