using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The inspector's part: makes a scene object with its component and gives every unset serialized
/// reference to a GameObject, Transform or engine/UI component a child object named after the field.
/// Game classes and prefabs are set by each scene builder itself.
/// </summary>
public static class Wire
{
    /// <summary>Makes NAME with T (fields filled before Awake, as a scene load does), under parent.</summary>
    public static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        T component = go.AddComponent<T>();
        Fill(component);
        go.SetActive(active);
        return component;
    }

    /// <summary>Gives each unset serialized reference of c a child object named after the field.</summary>
    public static void Fill(Component c)
    {
        foreach (FieldInfo f in Fields(c.GetType()))
        {
            if (!IsSerialized(f) || f.IsInitOnly || f.IsNotSerialized)
            {
                continue;
            }
            object value = f.GetValue(c);
            if (f.FieldType.IsArray && value == null && IsEngineType(f.FieldType.GetElementType()))
            {
                f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
            }
            else if ((value == null || (value is UnityEngine.Object o && o == null)) && IsEngineType(f.FieldType))
            {
                f.SetValue(c, Child(c.transform, f.Name, f.FieldType));
            }
        }
    }

    /// <summary>The instance fields of type and its bases up to MonoBehaviour.</summary>
    public static IEnumerable<FieldInfo> Fields(Type type)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                yield return f;
            }
        }
    }

    /// <summary>Whether the inspector shows f (public or [SerializeField]).</summary>
    public static bool IsSerialized(FieldInfo f)
    {
        return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
    }

    /// <summary>Sets a serialized field as the inspector does (a list given for an array field becomes one).</summary>
    public static void Set(object target, string field, object value)
    {
        foreach (FieldInfo f in Fields(target.GetType()))
        {
            if (f.Name == field)
            {
                if (value is IList list && f.FieldType.IsArray && !(value is Array))
                {
                    Array array = Array.CreateInstance(f.FieldType.GetElementType(), list.Count);
                    list.CopyTo(array, 0);
                    value = array;
                }
                f.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>Puts the objects of target's fields named in parts under the object of its field named parent, as the scene nests them.</summary>
    public static void Nest(Component target, string parent, params string[] parts)
    {
        Transform to = Part(target, parent);
        foreach (string part in parts)
        {
            Part(target, part).SetParent(to, false);
        }
    }

    static Transform Part(Component target, string field)
    {
        foreach (FieldInfo f in Fields(target.GetType()))
        {
            if (f.Name == field)
            {
                object value = f.GetValue(target);
                return value is GameObject go ? go.transform : ((Component)value).transform;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>count children of parent named NAME{first}.., each with a T (or just the objects).</summary>
    public static List<T> Children<T>(Transform parent, string name, int count, int first = 0) where T : class
    {
        List<T> list = new List<T>();
        for (int i = first; i < first + count; i++)
        {
            list.Add((T)Child(parent, name + i, typeof(T)));
        }
        return list;
    }

    /// <summary>A child of parent named NAME, with a component of type (or just the object).</summary>
    public static object Child(Transform parent, string name, Type type)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        if (type == typeof(GameObject))
        {
            return go;
        }
        if (type == typeof(Transform))
        {
            return go.transform;
        }
        return go.GetComponent(type) ?? go.AddComponent(type);
    }

    /// <summary>The Button on go (added if missing), calling onClick when pressed.</summary>
    public static Button OnClick(GameObject go, UnityAction onClick)
    {
        Button button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>A child of parent named NAME with a Button calling onClick.</summary>
    public static Button Button(GameObject parent, string name, UnityAction onClick)
    {
        return OnClick((GameObject)Child(parent.transform, name, typeof(GameObject)), onClick);
    }

    static bool IsEngineType(Type type)
    {
        return type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
            && (type.Namespace ?? "").StartsWith("UnityEngine"));
    }
}
