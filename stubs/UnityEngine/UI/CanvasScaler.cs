// Stand-in for Unity's CanvasScaler (engine stand-in): holds the scale mode and the reference resolution; the root
// canvas fills the screen, whose size is the reference the game gives, so the scale is one.
namespace UnityEngine.UI
{
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        /// <summary>
        /// This stub scales by no mode; Unity's CanvasScaler does.
        /// </summary>
        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}
