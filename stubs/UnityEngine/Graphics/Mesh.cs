// Stand-in for Unity's Mesh (engine stand-in): holds vertices, normals, uvs and triangles with Unity's checks on
// them; nothing draws it.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector3[] normalArray = new Vector3[0];
        Vector2[] uvArray = new Vector2[0];
        int[] triangleArray = new int[0];

        public int vertexCount
        {
            get { return vertexArray.Length; }
        }

        // Arrays go in and come out as copies, as in Unity.
        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                var v = value ?? new Vector3[0];
                if (MaxIndex(triangleArray) >= v.Length)
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                if (v.Length != vertexArray.Length)
                {
                    // The other per-vertex arrays no longer fit: they are dropped.
                    normalArray = new Vector3[0];
                    uvArray = new Vector2[0];
                }
                vertexArray = (Vector3[])v.Clone();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalArray.Clone(); }
            set
            {
                var v = value ?? new Vector3[0];
                if (v.Length != 0 && v.Length != vertexArray.Length)
                {
                    Debug.LogError("Mesh.normals is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                    return;
                }
                normalArray = (Vector3[])v.Clone();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set
            {
                var v = value ?? new Vector2[0];
                if (v.Length != 0 && v.Length != vertexArray.Length)
                {
                    Debug.LogError("Mesh.uv is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                    return;
                }
                uvArray = (Vector2[])v.Clone();
            }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            // Setting the triangles keeps no bounds in this stub, unlike Unity, which recalculates
            // the mesh's bounding volume when a triangle array is assigned.
            set
            {
                var v = value ?? new int[0];
                if (v.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                for (int i = 0; i < v.Length; i++)
                {
                    if (v[i] < 0 || v[i] >= vertexArray.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + v.Length + ", VertexCount: " + vertexArray.Length);
                        return;
                    }
                }
                triangleArray = (int[])v.Clone();
            }
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            normalArray = new Vector3[0];
            uvArray = new Vector2[0];
            triangleArray = new int[0];
        }

        // A hint to the graphics card that the mesh changes often; there is no graphics card here.
        public void MarkDynamic()
        {
        }

        static int MaxIndex(int[] indices)
        {
            int max = -1;
            for (int i = 0; i < indices.Length; i++)
            {
                if (indices[i] > max)
                    max = indices[i];
            }
            return max;
        }
    }
}
