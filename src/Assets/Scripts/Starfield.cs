/*
 * Builds a mesh of StarCount quads and shows it only while Game.GetStageSoftId() is above 0.5. The
 * four corners of each quad share one random position in a unit cube centred on the origin, and
 * differ only by UVs of 0 or 1. UpdateMesh is run from the context menu and writes into
 * MeshFilter.sharedMesh, reusing the existing mesh if there is one.
 */
using UnityEngine;

public class Starfield : MonoBehaviour
{
    public Game Game;
    public int StarCount;

    MeshRenderer meshRenderer;

    /// <summary>
    /// Two triangles per quad, 0-2-1 and 1-2-3. With corner index x + 2y, corner 0 is UV (0,0), 1
    /// is (1,0), 2 is (0,1) and 3 is (1,1).
    /// </summary>
    static int[] _quadInds = { 0, 2, 1, 1, 2, 3 };

    public void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }
    public void Update()
    {
        meshRenderer.enabled = Game.GetStageSoftId() > 0.5f;
    }

    [ContextMenu("Update Mesh")]
    public void UpdateMesh()
    {
        Vector3[] verts = new Vector3[StarCount * 4];
        Vector2[] uvs = new Vector2[StarCount * 4];
        int[] inds = new int[StarCount * 6];

        for (int starInd = 0; starInd < StarCount; starInd++)
        {
            int vertIndOffset = starInd * 4;
            // Quad indices
            for (int quadIndInd = 0; quadIndInd < _quadInds.Length; quadIndInd++)
            {
                // For star 2 the vertex offset is 8, so index slots 12–17 receive 8, 10, 9, 9, 10,
                // 11.
                inds[starInd * 6 + quadIndInd] = vertIndOffset + _quadInds[quadIndInd];
            }

            Vector3 pos = new Vector3(
                Random.Range(-0.5f, 0.5f),
                Random.Range(-0.5f, 0.5f),
                Random.Range(-0.5f, 0.5f));

            // Vertices and UVS
            for (int vertY = 0; vertY < 2; vertY++)
            {
                for (int vertX = 0; vertX < 2; vertX++)
                {
                    int vertInd = vertIndOffset + vertX + vertY * 2;
                    uvs[vertInd] = new Vector2(vertX, vertY);
                    verts[vertInd] = pos;
                }
            }
        }

        MeshFilter filter = GetComponent<MeshFilter>();
        // A mesh is created only when none exists. Otherwise the existing one is cleared and
        // refilled.
        if (filter.sharedMesh == null)
            filter.sharedMesh = new Mesh() { name = "Starfield" };
        Mesh mesh = filter.sharedMesh;
        mesh.Clear();
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.triangles = inds;

        Debug2.LogWarning("Updating starfield mesh");
    }
}
