using System.Reflection;
using UnityEngine;

/// <summary>
/// Part of the "Lobby" scene: its Social popups' objects (friends, inbox, quests, treasure mode, share,
/// consent and events). Buttons are named after the handler they call.
/// </summary>
public static class LobbySocial
{
    public static void Build()
    {
        Transform root = new GameObject("SocialPopups").transform;
    }

    /// <summary>
    /// A popup object of T under parent as the scene holds it: inactive until wire (the inspector's other
    /// references) has run, with its PopupTween and its Switch (the shown part) hidden.
    /// </summary>
    public static T Popup<T>(string name, Transform parent, System.Action<T> wire = null) where T : Component
    {
        T popup = Wire.Make<T>(name, parent, false);
        popup.gameObject.AddComponent<PopupTween>();
        FieldInfo sw = typeof(T).GetField("Switch", BindingFlags.Public | BindingFlags.Instance);
        if (sw != null && sw.GetValue(popup) is GameObject go && go != popup.gameObject)
        {
            go.SetActive(false);
        }
        if (wire != null)
        {
            wire(popup);
        }
        popup.gameObject.SetActive(true);
        return popup;
    }

    /// <summary>A child button named after the handler it calls.</summary>
    public static void Button(Component popup, string name, UnityEngine.Events.UnityAction onClick)
    {
        Wire.OnClick(((GameObject)Wire.Child(Switch(popup), name, typeof(GameObject))), onClick);
    }

    /// <summary>The share button of a popup (UIShareButton with its Button on the same object).</summary>
    public static UIShareButton ShareButton(Component popup)
    {
        GameObject go = (GameObject)Wire.Child(Switch(popup), "ShareButton", typeof(GameObject));
        go.AddComponent<UnityEngine.UI.Button>();
        return go.AddComponent<UIShareButton>();
    }

    static Transform Switch(Component popup)
    {
        FieldInfo sw = popup.GetType().GetField("Switch", BindingFlags.Public | BindingFlags.Instance);
        return sw != null && sw.GetValue(popup) is GameObject go ? go.transform : popup.transform;
    }
}
