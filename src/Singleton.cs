using UnityEngine;

/// <summary>
/// One object of type T, found on first use in the scene (also an inactive one) or made on a new GameObject
/// that outlives scene loads.
/// After the application quits no new one is made and Instance gives null.
/// </summary>
public class Singleton<T> : EventDispatcher where T : MonoBehaviour
{
    private static T _instance;
    private static bool applicationIsQuitting = false;

    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                return null;
            }
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>(true);
                if (_instance == null)
                {
                    GameObject singleton = new GameObject(typeof(T).ToString());
                    _instance = singleton.AddComponent<T>();
                    DontDestroyOnLoad(singleton);
                }
            }
            return _instance;
        }
    }

    public virtual void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }
}
