using UnityEngine;

/// <summary>
/// Singleton for popups: the scene's popup object of type T, found also while it is hidden.
/// </summary>
public class PopupSingleton<T> : Singleton<T> where T : MonoBehaviour
{
    public virtual void ShowPopup()
    {
        gameObject.SetActive(true);
    }
}
