// Stand-in for Unity's CanvasScaler (engine stand-in): holds the reference resolution; the root canvas fills the screen.
namespace UnityEngine.UI
{
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}
