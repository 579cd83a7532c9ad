// Stand-in for Unity's Gizmos (engine stand-in): editor-only drawing. There is no editor: the shapes are not drawn,
// the matrix they would be drawn with is kept.
namespace UnityEngine
{
    public static class Gizmos
    {
        static Matrix4x4 current = Matrix4x4.identity;

        public static Matrix4x4 matrix
        {
            get { return current; }
            set { current = value; }
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
