/*
 * Declares an empty Singleton-based type whose constructor is protected.
 */
using UnityEngine;

public class ItemUsePopup: Singleton<ItemUsePopup>
{
    protected ItemUsePopup()
    {
    }
}
