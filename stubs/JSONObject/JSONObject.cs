// Stand-in for JSONObject (the "JSONObject for Unity" JSON tree class, global namespace); parsing and printing go through Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject : IEnumerable
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

    public Type type = Type.NULL;
    /// <summary>Children: the values of an OBJECT (parallel to keys) or the items of an ARRAY.</summary>
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public long i;
    public bool useInt;
    public bool b;
    string numText;

    public JSONObject() { }
    public JSONObject(Type t) { type = t; }

    /// <summary>Parses JSON text; text that is not JSON gives a NULL object.</summary>
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        // The maxDepth, storeExcessLevels and strict arguments are ignored in this stub, unlike
        // the asset, where maxDepth limits how deep parsing goes.
        if (string.IsNullOrWhiteSpace(str)) return;
        try
        {
            using (var reader = new JsonTextReader(new StringReader(str)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                From(JToken.ReadFrom(reader), this);
        }
        catch (JsonException) { Clear(); }
    }

    public static JSONObject Create() { return new JSONObject(); }
    public static JSONObject Create(Type t) { return new JSONObject(t); }
    public static JSONObject Create(bool val) { return new JSONObject { type = Type.BOOL, b = val }; }
    public static JSONObject Create(float val) { return Number(val, (long)val, false, val.ToString("R", CultureInfo.InvariantCulture)); }
    public static JSONObject Create(double val) { return Number((float)val, (long)val, false, val.ToString("R", CultureInfo.InvariantCulture)); }
    public static JSONObject Create(long val) { return Number(val, val, true, val.ToString(CultureInfo.InvariantCulture)); }
    public static JSONObject Create(int val) { return Create((long)val); }
    public static JSONObject CreateStringObject(string val) { return val == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = val }; }

    static JSONObject Number(float f, long l, bool isInt, string text)
    {
        return new JSONObject { type = Type.NUMBER, n = f, i = l, useInt = isInt, numText = text };
    }

    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsString { get { return type == Type.STRING; } }
    public bool IsNumber { get { return type == Type.NUMBER; } }
    public bool IsBool { get { return type == Type.BOOL; } }
    public bool IsObject { get { return type == Type.OBJECT; } }
    public bool IsArray { get { return type == Type.ARRAY; } }
    public int Count { get { return list.Count; } }

    public JSONObject this[int index]
    {
        get { return index >= 0 && index < list.Count ? list[index] : null; }
        set { list[index] = value; }
    }

    public JSONObject this[string key]
    {
        get { return GetField(key); }
        set { SetField(key, value); }
    }

    public void Add(bool val) { Add(Create(val)); }
    public void Add(float val) { Add(Create(val)); }
    public void Add(double val) { Add(Create(val)); }
    public void Add(long val) { Add(Create(val)); }
    public void Add(int val) { Add(Create(val)); }
    public void Add(string val) { Add(CreateStringObject(val)); }
    public void Add(JSONObject obj)
    {
        if (obj == null) obj = new JSONObject();
        if (type != Type.ARRAY) type = Type.ARRAY;
        list.Add(obj);
    }

    public void AddField(string name, bool val) { AddField(name, Create(val)); }
    public void AddField(string name, float val) { AddField(name, Create(val)); }
    public void AddField(string name, double val) { AddField(name, Create(val)); }
    public void AddField(string name, long val) { AddField(name, Create(val)); }
    public void AddField(string name, int val) { AddField(name, Create(val)); }
    public void AddField(string name, string val) { AddField(name, CreateStringObject(val)); }
    public void AddField(string name, JSONObject obj)
    {
        if (obj == null) obj = new JSONObject();
        if (type != Type.OBJECT)
        {
            if (type == Type.ARRAY) for (int k = keys.Count; k < list.Count; k++) keys.Add(k.ToString(CultureInfo.InvariantCulture));
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(obj);
    }

    public void SetField(string name, string val) { SetField(name, CreateStringObject(val)); }
    public void SetField(string name, bool val) { SetField(name, Create(val)); }
    public void SetField(string name, float val) { SetField(name, Create(val)); }
    public void SetField(string name, long val) { SetField(name, Create(val)); }
    public void SetField(string name, int val) { SetField(name, Create(val)); }
    public void SetField(string name, JSONObject obj)
    {
        int k = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        if (k >= 0) list[k] = obj ?? new JSONObject();
        else AddField(name, obj);
    }

    public void RemoveField(string name)
    {
        int k = keys.IndexOf(name);
        if (k < 0) return;
        keys.RemoveAt(k);
        list.RemoveAt(k);
    }

    public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT) return null;
        int k = keys.IndexOf(name);
        return k >= 0 && k < list.Count ? list[k] : null;
    }

    public void Clear()
    {
        type = Type.NULL;
        list.Clear();
        keys.Clear();
        str = null; n = 0; i = 0; b = false; useInt = false; numText = null;
    }

    /// <summary>As in the asset: true when the object exists (whatever its value).</summary>
    public static implicit operator bool(JSONObject o) { return (object)o != null; }

    public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

    public override string ToString() { return Print(false); }
    public string ToString(bool pretty) { return Print(pretty); }

    public string Print(bool pretty = false)
    {
        var text = new StringWriter(CultureInfo.InvariantCulture);
        using (var writer = new JsonTextWriter(text) { Formatting = pretty ? Formatting.Indented : Formatting.None })
            Write(writer, this);
        return text.ToString();
    }

    static void Write(JsonWriter w, JSONObject o)
    {
        switch (o == null ? Type.NULL : o.type)
        {
            case Type.STRING: w.WriteValue(o.str); break;
            case Type.NUMBER: w.WriteRawValue(o.numText ?? (o.useInt ? o.i.ToString(CultureInfo.InvariantCulture) : o.n.ToString("R", CultureInfo.InvariantCulture))); break;
            case Type.BOOL: w.WriteValue(o.b); break;
            case Type.BAKED: w.WriteRawValue(o.str); break;
            case Type.OBJECT:
                w.WriteStartObject();
                for (int k = 0; k < o.list.Count; k++) { w.WritePropertyName(k < o.keys.Count ? o.keys[k] : k.ToString(CultureInfo.InvariantCulture)); Write(w, o.list[k]); }
                w.WriteEndObject();
                break;
            case Type.ARRAY:
                w.WriteStartArray();
                foreach (var item in o.list) Write(w, item);
                w.WriteEndArray();
                break;
            default: w.WriteNull(); break;
        }
    }

    static JSONObject From(JToken t, JSONObject into)
    {
        var o = into ?? new JSONObject();
        switch (t.Type)
        {
            case JTokenType.Object:
                o.type = Type.OBJECT;
                foreach (var p in ((JObject)t).Properties()) { o.keys.Add(p.Name); o.list.Add(From(p.Value, null)); }
                break;
            case JTokenType.Array:
                o.type = Type.ARRAY;
                foreach (var item in (JArray)t) o.list.Add(From(item, null));
                break;
            case JTokenType.Integer:
                var v = ((JValue)t).Value;
                if (v is System.Numerics.BigInteger big) { o.type = Type.NUMBER; o.n = (float)big; o.i = (long)(double)big; o.numText = big.ToString(); }
                else { long l = System.Convert.ToInt64(v, CultureInfo.InvariantCulture); o.type = Type.NUMBER; o.n = l; o.i = l; o.useInt = true; o.numText = l.ToString(CultureInfo.InvariantCulture); }
                break;
            case JTokenType.Float:
                double d = System.Convert.ToDouble(((JValue)t).Value, CultureInfo.InvariantCulture);
                o.type = Type.NUMBER; o.n = (float)d; o.i = (long)d; o.numText = d.ToString("R", CultureInfo.InvariantCulture);
                break;
            case JTokenType.Boolean: o.type = Type.BOOL; o.b = (bool)t; break;
            case JTokenType.String: o.type = Type.STRING; o.str = (string)t; break;
            default: o.type = Type.NULL; break;
        }
        return o;
    }
}
