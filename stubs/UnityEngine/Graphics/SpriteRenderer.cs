// Stand-in for Unity's SpriteRenderer (engine stand-in): holds its tint colour; draws nothing.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        Color tint = Color.white;

        public Color color
        {
            get { return tint; }
            set { tint = value; }
        }
    }
}
