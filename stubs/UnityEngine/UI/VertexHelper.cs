// Stand-in for Unity's VertexHelper and UIVertex (engine stand-in): the mesh a Graphic builds; it is kept, never drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's UIVertex also carries a normal, a tangent and further UV channels; this stub keeps
    /// only the position, the colour and two UV sets.
    /// </summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
        public Vector2 uv1;
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        internal readonly List<UIVertex> vertices = new List<UIVertex>();
        internal readonly List<int> indices = new List<int>();

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        // Appends these vertices and their triangle indices (three per triangle) as they are, as Unity does.
        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            vertices.AddRange(verts);
            if (indices != null)
                this.indices.AddRange(indices);
        }

        internal void AddQuad(Vector3 bottomLeft, Vector3 topRight, Color32 color)
        {
            int first = vertices.Count;
            var v = new UIVertex();
            v.color = color;
            v.position = new Vector3(bottomLeft.x, bottomLeft.y, 0);
            v.uv0 = Vector2.zero;
            vertices.Add(v);
            v.position = new Vector3(bottomLeft.x, topRight.y, 0);
            v.uv0 = new Vector2(0, 1);
            vertices.Add(v);
            v.position = new Vector3(topRight.x, topRight.y, 0);
            v.uv0 = Vector2.one;
            vertices.Add(v);
            v.position = new Vector3(topRight.x, bottomLeft.y, 0);
            v.uv0 = new Vector2(1, 0);
            vertices.Add(v);
            indices.Add(first);
            indices.Add(first + 1);
            indices.Add(first + 2);
            indices.Add(first + 2);
            indices.Add(first + 3);
            indices.Add(first);
        }
    }
}
