using System;
using System.Collections;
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
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsNotSerialized)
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

    static bool IsEngineType(Type type)
    {
        return type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
            && (type.Namespace ?? "").StartsWith("UnityEngine"));
    }
}
