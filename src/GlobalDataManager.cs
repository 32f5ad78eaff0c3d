using UnityEngine;

/// <summary>
/// Which in-game item button is armed; InGameLoadingPopup clears them when a level loads.
/// </summary>
public class GlobalDataManager : Singleton<GlobalDataManager>
{
    public bool isDartButton = false;
    public bool isSapButton = false;
    public bool isPunchGunButton = false;
    public bool isNetButton = false;

    protected GlobalDataManager() { }
}
