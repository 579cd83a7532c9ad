// Stand-in for Unity's UIBehaviour (engine stand-in): the base of UI components, with the messages they override.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        // True while the component is enabled on an active object (Unity's IsActive).
        internal bool IsActive()
        {
            // Unity's IsActive is public and virtual; this one is neither.
            return isActiveAndEnabled;
        }
    }
}
