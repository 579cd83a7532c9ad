// Stand-in for Unity's UnityEngine.Sprites.DataUtility (engine stand-in): where a sprite lies in its texture.
namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        // The sprite's rectangle in its texture's 0..1 uv space, as (xMin, yMin, xMax, yMax).
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            var texture = sprite.sourceTexture;
            if (texture == null || texture.width <= 0 || texture.height <= 0)
                return new Vector4(0f, 0f, 1f, 1f);
            var r = sprite.textureArea;
            float w = texture.width;
            float h = texture.height;
            return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
        }
    }
}
