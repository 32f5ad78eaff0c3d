// Stand-in for SRDebugger and its SRF base (Stompy Robot): the in-game debug console starter, which shows nothing here.
using UnityEngine;

namespace SRDebugger
{
    /// <summary>Would start the debug console; does nothing visible.</summary>
    public class SRDebuggerInit : MonoBehaviour { }
}

namespace SRF
{
    /// <summary>MonoBehaviour with cached transform and game object.</summary>
    public abstract class SRMonoBehaviour : MonoBehaviour
    {
        Transform cachedTransform;
        GameObject cachedGameObject;

        public Transform CachedTransform => cachedTransform != null ? cachedTransform : (cachedTransform = transform);
        public GameObject CachedGameObject => cachedGameObject != null ? cachedGameObject : (cachedGameObject = gameObject);
    }
}
