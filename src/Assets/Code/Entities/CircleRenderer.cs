/*
 * Builds a flat ring mesh in the XY plane for this object's MeshFilter, and rebuilds it whenever
 * the outer or inner radius changes through its property. Awake creates the mesh and assigns it;
 * until then UpdateMesh returns at once, so a radius set earlier is only stored. OnDestroy
 * destroys the mesh this component made.
 */
using UnityEngine;

public class CircleRenderer : MonoBehaviour
{
    public int Segments = 48;

    [SerializeField]
    float outerRadius = 1;
    [SerializeField]
    float innerRadius = 0.5f;

    [System.NonSerialized]
    Mesh mesh;

    public float OuterRadius
    {
        get { return outerRadius; }
        set
        {
            // An unchanged value skips the rebuild.
            if (value != outerRadius)
            {
                outerRadius = value;
                UpdateMesh();
            }
        }
    }

    public float InnerRadius
    {
        get { return innerRadius; }
        set
        {
            if (value != innerRadius)
            {
                innerRadius = value;
                UpdateMesh();
            }
        }
    }

    // Each ring gets its own mesh, also a clone of another ring.
    public void Awake()
    {
        var filter = GetComponent<MeshFilter>();
        // With no MeshFilter the mesh stays null, so later radius changes only store their values.
        if (filter == null)
        {
            return;
        }

        mesh = new Mesh() { name = "Circle" };
        // Hints to Unity that this mesh's data will be replaced often.
        mesh.MarkDynamic();
        filter.sharedMesh = mesh;
        UpdateMesh();
    }

    public void OnDestroy()
    {
        if (mesh != null)
        {
            Destroy(mesh);
        }
    }

    void UpdateMesh()
    {
        if (mesh == null)
        {
            return;
        }

        // Changing Segments takes effect only at the next rebuild. At least 3 segments are used, a
        // negative outer radius becomes 0, and the inner radius is kept within 0..outer (inner 2
        // with outer 1 gives inner 1).
        var segments = Mathf.Max(3, Segments);
        var outer = Mathf.Max(0, outerRadius);
        var inner = Mathf.Clamp(innerRadius, 0, outer);

        // a pair of vertices (outer, inner) at each step round the circle; the first pair is repeated at
        // the end so the texture coordinates can run 0..1
        var vertices = new Vector3[(segments + 1) * 2];
        var uvs = new Vector2[vertices.Length];
        // With 48 segments this makes 49 pairs (98 vertices); u runs 0, 1/48 … 1, and the last
        // pair lands on the first.
        for (var i = 0; i <= segments; i++)
        {
            var u = i / (float)segments;
            var angle = u * Mathf.PI * 2;
            var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);

            vertices[i * 2] = direction * outer;
            vertices[i * 2 + 1] = direction * inner;
            uvs[i * 2] = new Vector2(u, 1);
            uvs[i * 2 + 1] = new Vector2(u, 0);
        }

        // Each segment joins pair i to pair i+1 with two triangles, (o0, i0, o1) and (i0, i1, o1);
        // 48 segments give 288 indices.
        var triangles = new int[segments * 6];
        for (var i = 0; i < segments; i++)
        {
            var o0 = i * 2;
            var i0 = i * 2 + 1;
            var o1 = i * 2 + 2;
            var i1 = i * 2 + 3;

            triangles[i * 6] = o0;
            triangles[i * 6 + 1] = i0;
            triangles[i * 6 + 2] = o1;
            triangles[i * 6 + 3] = i0;
            triangles[i * 6 + 4] = i1;
            triangles[i * 6 + 5] = o1;
        }

        // When the vertex count shrinks, the old triangles could index past the new vertices, so
        // the mesh is cleared first.
        if (mesh.vertexCount != vertices.Length)
        {
            mesh.Clear();
        }
        mesh.vertices = vertices;
        mesh.uv = uvs;
        // Triangles are set last, once the vertices they index exist.
        mesh.triangles = triangles;
    }
}
