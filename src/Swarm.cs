/*
 * Keeps a crowd of items spread along a Track and draws them all as one dynamic mesh of small
 * pyramids. Awake seeds the list in ascending TrackProgress order and gives each item a sideways
 * offset chosen to keep it apart from its neighbours. Update moves each item forward by the
 * track's modifier at its offset, wraps it at the track length, and then calls UpdateMesh.
 * UpdateMesh walks the items with one incremental track cursor, nudges small ordering inversions
 * back toward sorted order, and writes five vertices per item through SetQuad. PushMesh then
 * uploads them, with the vertex, uv and index buffers rebuilt only when the item count changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Swarm : MonoBehaviour
{
    public Track Path;
    public UIGame GameUI;

    [Serializable]
    public class Item
    {
        public float TrackProgress;
        public float XPosition;
    }

    public Vector3 Size;
    /// <summary>
    /// Both loops move a single cursor by the gap between consecutive items, so the list has to
    /// stay roughly sorted by TrackProgress.
    /// </summary>
    public List<Item> Items = new List<Item>();
    public int Count = 50;

    private Vector3[] vertices;
    private Vector2[] uvs;
    private int[] indices;

    private Vector3 halfSize;

    /// <summary>
    /// Four triangles fan out from vertex 0, the raised centre, around corners 1, 2, 4 and 3,
    /// giving a pyramid without a base.
    /// </summary>
    public static readonly int[] _quad_inds = new[] { 0,1,2, 0,2,4, 0,4,3, 0,3,1 };

    public void Awake()
    {
        Items.Clear();
        for (int i = 0; i < Count; i++)
        {
            // The base progress is evenly spaced and jittered by up to half a unit either way,
            // then clamped at zero; for example, Length 100, Count 50 and i 10 give 20 ± 0.5.
            var item = new Item() { TrackProgress = Mathf.Max(i * Path.Length / Count - UnityEngine.Random.insideUnitCircle.y * 0.5f, 0) };

            // Finds the first existing item further along, so that inserting there keeps Items in
            // ascending order, with equal values placed after.
            int before = 0;
            for (; before < Items.Count; before++)
            {
                if (Items[before].TrackProgress > item.TrackProgress)
                    break;
            }

            // The neighbour window reaches up to three items on each side of the insert point;
            // with an empty list, end is -1 and no comparison runs.
            int start = Mathf.Max(before - 3, 0);
            int end = Mathf.Min(before + 3, Items.Count - 1);

            float dev = 0;
            for (int j = 0; j < 5; j++)
            {
                float _x = UnityEngine.Random.insideUnitCircle.x;
                // Multiplying by the absolute value keeps the sign and biases the offset toward
                // the centre: a draw of 0.5 gives 0.05, and the full range is -0.2 to 0.2.
                _x *= Mathf.Abs(_x) * 0.2f;

                float min = 10f;
                for (int k = start; k <= end; k++)
                {
                    min = Mathf.Min(min, Mathf.Abs(_x - Items[k].XPosition));
                }

                // Keeps the candidate furthest from its nearest neighbour and stops early once a
                // gap above 0.04 is found; with no neighbours, min stays 10 and the first
                // candidate wins.
                if (min > dev)
                {
                    dev = min;
                    item.XPosition = _x;
                    if (min > 0.04f)
                        break;
                }
            }

            Items.Insert(before, item);
        }
    }

    public void Update()
    {
        // Without a UI the swarm always moves; above 0.4 tab activation it freezes, and between
        // 0.1 and 0.4 it moves only on even frames.
        if (GameUI != null)
        {
            if (!GameUI.GetIsGameVisible())
                return;

            float tabActivation = this.GameUI.GetTabActivation();
            if (tabActivation > 0.1f)
            {
                if (tabActivation > 0.4f)
                    return;
                if (Time.frameCount % 2 == 1)
                    return;
            }
        }

        float length = Path.Length;
        var trackPos = new Track.TrackPosition(Path, 0);
        float lastTrackPos = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            Item item = Items[i];
            // A drop in progress means this item has wrapped, so the cursor restarts from the
            // track start instead of stepping backwards.
            if (item.TrackProgress < lastTrackPos)
            {
                trackPos = new Track.TrackPosition(Path, 0);
                lastTrackPos = 0;
            }

            trackPos.Add(item.TrackProgress - lastTrackPos);
            lastTrackPos = item.TrackProgress;

            float tspeed = trackPos.GetModifier(item.XPosition);
            item.TrackProgress += Time.deltaTime * tspeed;
            // Subtracting keeps the overshoot, which leaves the item near the start while it still
            // sits at the end of the list.
            if (item.TrackProgress >= length)
            {
                item.TrackProgress -= length;
            }
        }

        UpdateMesh();
    }

    private void RequireVertices()
    {
        // Buffers are reallocated only when the item count changes; for example, 50 items need 250
        // vertices and 600 indices. UVs and indices are fixed after that.
        if (vertices == null || vertices.Length != Items.Count * 5)
        {
            vertices = new Vector3[Items.Count * 5];
            uvs = new Vector2[Items.Count * 5];
            indices = new int[Items.Count * _quad_inds.Length];
            for (int i = 0; i < Items.Count; i++)
            {
                int i0 = i * _quad_inds.Length;
                int v0 = i * 5;
                for (int j = 0; j < _quad_inds.Length; j++)
                {
                    indices[i0 + j] = v0 + _quad_inds[j];
                }

                uvs[v0] = new Vector2(0.5f, 0.5f);
                for (int x = 0; x <= 1; x++)
                {
                    for (int y = 0; y <= 1; y++)
                    {
                        // Corners 1 to 4 get uv (0,0), (1,0), (0,1) and (1,1), and the centre gets
                        // (0.5,0.5).
                        int vi = 1 + y + x * 2;
                        uvs[v0 + vi] = new Vector2(y, x);
                    }
                }
            }
        }
    }

    public void UpdateMesh()
    {
        halfSize = Size / 2;

        RequireVertices();

        float phase = Time.time * 6 * 3;

        Track.TrackPosition trackPos = new Track.TrackPosition(Path, 0);
        float lastPos = 0;
        int swapped = 0;

        var itemTransform = Path.transform;
        var meshTransform = transform;
        // Gives the path origin in this object's local space, so the vertices line up with the
        // path.
        Vector3 meshItemOrigin = meshTransform.InverseTransformPoint(itemTransform.TransformPoint(Vector3.zero));
        for (int i = 0; i < Items.Count; i++)
        {
            Item item = Items[i];

            float delta = item.TrackProgress - lastPos;
            // A small inversion is fixed by swapping with the previous entry, one step per frame.
            // A gap of five or more is treated as a wrap and left in place. In both cases the
            // cursor steps back.
            if (delta < 0)
            {
                swapped++;
                if (delta > -5)
                {
                    Items[i] = Items[i - 1];
                    Items[i - 1] = item;
                }
                trackPos.Sub(lastPos - item.TrackProgress);
            }
            else
            {
                trackPos.Add(item.TrackProgress - lastPos);
            }
            lastPos = item.TrackProgress;

            float xpos = item.XPosition;

            trackPos.GetLocalPosDir(xpos, out var wpos, out var wfwd);

            // The wobble is at most 0.1 radians and is offset by lateral position, so neighbouring
            // items sway out of step.
            float ang = phase - xpos * 100;
            ang = Mathf.Sin(ang) * 0.1f;

            // Items are written in reverse list order, so the last item fills vertices 0 to 4.
            int v = (Items.Count - i - 1) * 5;

            // Shifts the point sideways along the forward direction turned 90 degrees; forward
            // (0,1) with xpos 0.1 moves it by -0.1 on x.
            Vector3 pos = meshItemOrigin + new Vector3(wpos.x + xpos * -wfwd.y, 0, wpos.y + xpos * wfwd.x);

            SetQuad(v, pos, wfwd, ang);
        }

        PushMesh();
    }

    /// <summary>
    /// Writes one pyramid at v. The apex sits 0.2 above pos, and the corners lie half Size.x to
    /// each side and half Size.z front and back, turned by ang.
    /// </summary>
    private void SetQuad(int v, Vector3 pos, Vector2 wfwd, float ang)
    {
        // angle wave
        float rad_sq = ang * ang;
        // Pushes the quad forward by ang squared, which is at most 0.01.
        pos.x += rad_sq * wfwd.x;
        pos.z += rad_sq * wfwd.y;

        // angle rotation
        float sin = ang;
        // Uses the small-angle forms sin ≈ ang and cos ≈ 1; the turned vector is not renormalised,
        // so it is at most about 0.5 percent longer.
        float cos = 1;

        var fwdDetached = new Vector2(
            wfwd.x * cos + -wfwd.y * sin,
            wfwd.y * cos + wfwd.x * sin
        );

        var right = new Vector2(-fwdDetached.y, fwdDetached.x);

        fwdDetached.x *= halfSize.z;
        fwdDetached.y *= halfSize.z;

        right.x *= halfSize.x;
        right.y *= halfSize.x;

        vertices[v++] = pos + Vector3.up * 0.2f;
        vertices[v++] = new Vector3(pos.x - right.x - fwdDetached.x, pos.y, pos.z - right.y - fwdDetached.y);
        vertices[v++] = new Vector3(pos.x + right.x - fwdDetached.x, pos.y, pos.z + right.y - fwdDetached.y);
        vertices[v++] = new Vector3(pos.x - right.x + fwdDetached.x, pos.y, pos.z - right.y + fwdDetached.y);
        vertices[v++] = new Vector3(pos.x + right.x + fwdDetached.x, pos.y, pos.z + right.y + fwdDetached.y);
    }

    private void PushMesh()
    {
        var filter = GetComponent<MeshFilter>();

        if (filter.sharedMesh == null)
        {
            filter.sharedMesh = new Mesh() { name = "Swarm" };
            filter.sharedMesh.MarkDynamic();
        }

        var mesh = filter.sharedMesh;
        // A new vertex count needs a full rebuild, and Clear comes first so the old triangles
        // never index past the new vertices; otherwise only positions are sent.
        if (mesh.vertexCount != vertices.Length)
        {
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.triangles = indices;
            Debug2.LogWarning("Resized swarm mesh");
        }
        else
        {
            mesh.vertices = vertices;
        }
    }
}
