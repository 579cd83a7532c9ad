// Stand-in for Unity's Sprite (engine stand-in): a rectangle of a texture, in pixels; drawn by nothing.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        internal Texture2D sourceTexture;
        internal Rect textureArea;

        Sprite()
        {
        }

        // The sprite covering `rect` (in pixels) of `texture`; the pivot only matters for drawing.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (ReferenceEquals(texture, null))
                throw new System.ArgumentNullException("texture");
            var sprite = new Sprite();
            sprite.sourceTexture = texture;
            sprite.textureArea = rect;
            return sprite;
        }
    }
}
