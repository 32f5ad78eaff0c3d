// Stand-in for RotaryHeart's Serializable Dictionary: a plain Dictionary that Unity could serialize.
using System;
using System.Collections.Generic;

namespace RotaryHeart.Lib.SerializableDictionary
{
    [Serializable]
    public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue> { }
}
