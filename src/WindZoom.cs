/*
 * Builds a mesh of thin streaks for the span otime to ntime, at Count streaks per time unit.
 * Streak i starts at i/Count and takes its direction and length from a generator reseeded at every
 * multiple of 16. Each streak is a quad whose head and tail follow the two times, and the mesh is
 * rebuilt on every call.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class WindZoom : MonoBehaviour
{
    public const int Count = 40;
    public const float Speed = 14f;

    public int Direction = 1;

    private static int[] _quadInds = new int[] { 0, 1, 3, 0, 3, 2 };
    private List<Vector3> vertices = new List<Vector3>();
    private List<int> indices = new List<int>();

    public void UpdateMesh(float otime, float ntime, float minT, float maxT)
    {
        otime = Mathf.Clamp(otime, minT, maxT);
        ntime = Mathf.Clamp(ntime, minT, maxT);

        // Streaks that start up to one unit before otime may still show. For example, otime 2.3
        // and ntime 2.5 give 52 to 100 before the clamps to minT and maxT minus one.
        int iFrom = Mathf.FloorToInt(otime * Count) - Count;
        int iTo = Mathf.CeilToInt(ntime * Count);

        iFrom = Mathf.Max(iFrom, Mathf.CeilToInt(minT * Count));
        iTo = Mathf.Min(iTo, Mathf.FloorToInt((maxT - 1f) * Count));

        if (iTo > iFrom)
        {
            // Seeds with the start of the 16-index block containing iFrom, then discards one draw
            // for each earlier index in that block.
            int iFrom16 = (iFrom / 16) * 16;
            var rand = new System.Random(iFrom16);
            for (int i = iFrom16; i < iFrom; i++)
            {
                rand.NextDouble();
            }

            for (int i = iFrom; i < iTo; i++)
            {
                if (i % 16 == 0)
                    rand = new System.Random(i);

                // One draw yields two 5-bit values: bits 5–9 set the angle offset and bits 0–4 the
                // length, each as k/32.
                int combined = rand.Next(1024);
                float localT = (float)i / Count;

                float angle = (int)(combined / 32 % 32) / 32f;

                float len = (int)(combined % 32) / 32f;

                // Successive streaks turn by 1/8.5 of a circle, and the random part adds up to
                // half a step.
                float ang = (angle * 0.5f + i) / 8.5f * Mathf.PI * 2;
                Vector2 dir = new Vector2(Mathf.Sin(ang), Mathf.Cos(ang));

                // The fourth power keeps most outer radii near 0.6. Positions use the reciprocal
                // of the eased radius, so with len 0 a streak moves from about 3.33 toward 1.67.
                float cubicRad1 = Mathf.Lerp(0.3f, 0.5f, len);
                float cubicRadius = Mathf.Lerp(0.6f, 1.8f, len * len * len * len);

                // Gives the streak's age at each end of the span, clamped to 0–1; ntime drives the
                // head and otime the tail.
                float localTime1 = Mathf.Clamp01(otime - localT);
                float localTime2 = Mathf.Clamp01(ntime - localT);

                const float verticalSpeed = 1;
                const float horizontalSpeed = 1;

                Vector2 pos = dir * (1f / Easing.PowerOut(cubicRad1, cubicRadius, verticalSpeed, Easing.PowerOut(0f, 1f, horizontalSpeed, localTime2)));
                Vector2 pos2 = dir * (1f / Easing.PowerOut(cubicRad1, cubicRadius, verticalSpeed, Easing.PowerIn(0f, 1f, horizontalSpeed, localTime1)));

                Vector3 right = Vector3.Cross(dir, Vector3.forward);
                // Width peaks at 0.05 when the span's midpoint is half a unit after the streak
                // starts, and it reaches zero at the start and one unit later.
                float ttime = (((otime + ntime) * 0.5f) - (localT + 0.5f)) * 2;
                float curveWidth = (1f - ttime * ttime) * 0.05f;

                for (int j = 0; j < _quadInds.Length; j++)
                {
                    indices.Add(vertices.Count + _quadInds[j]);
                }

                // rx picks the side and rz moves from head to tail, giving corner order 0 to 3 as
                // used by _quadInds.
                for (int rx = 0; rx < 2; rx++)
                {
                    for (int rz = 0; rz < 2; rz++)
                    {
                        vertices.Add(
                            (rx - 0.5f) * right * curveWidth +
                            Vector3.Lerp(pos, pos2, rz)
                        );
                    }
                }
            }
        }

        var filter = GetComponent<MeshFilter>();

        if (filter.sharedMesh == null)
        {
            filter.sharedMesh = new Mesh() { name = "Wind Zoom" };
            filter.sharedMesh.MarkDynamic();
        }

        var mesh = filter.sharedMesh;
        // Clears on every call, so an empty span leaves an empty mesh; the lists are emptied
        // afterwards for the next call.
        mesh.Clear();
        if (vertices.Count > 0)
        {
            mesh.vertices = vertices.ToArray();
            mesh.triangles = indices.ToArray();
        }

        vertices.Clear();
        indices.Clear();
    }
}
