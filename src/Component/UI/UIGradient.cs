/*
 * Fills the rect with a gradient mesh that has one row of vertices at each distinct key time of a
 * Unity Gradient, letting vertex colour interpolation follow the gradient between keys. The colour
 * and alpha key times are merged into one sorted list, the gradient is evaluated at each, and a
 * grid of rows by BottomSegments columns is built with two triangles per cell. With
 * BottomArcHeight above zero, each column is also raised by a cosine curve between BottomAngFrom
 * and BottomAngTo, normalised to its own extents.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIGradient : Graphic
{
    public Gradient Gradient;
    public float BottomAngFrom = 0f;
    public float BottomAngTo = 0f;
    public float BottomArcHeight = 0f;
    public int BottomSegments = 2;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        RectTransform rt = rectTransform;
        Rect r = rt.rect;
        vh.Clear();

        float minNorth = 0f;
        float maxNorth = 0f;

        // Without arc height both extents stay 0, which later skips the offset step.
        if(BottomArcHeight > 0f)
        {
            float eastFrom = Mathf.Cos(BottomAngFrom * Mathf.Deg2Rad);
            float eastTo = Mathf.Cos(BottomAngTo * Mathf.Deg2Rad);

            // Cosine extents of the sweep; AnglePasses widens them to -1 or 1 when 180° or 0°
            // falls inside it.
            minNorth = AnglePasses(180f) ? -1f : Mathf.Min (eastFrom, eastTo);
            maxNorth = AnglePasses(0f) ? 1f : Mathf.Max (eastFrom, eastTo);
        }

        List<UIVertex> vertices = new List<UIVertex>();
        List<int> indices = new List<int>();

        GradientColorKey[] colorKeys = Gradient.colorKeys;
        GradientAlphaKey[] alphaKeys = Gradient.alphaKeys;

        //Ordered list of unique times for keys.
        List<float> keyTimes = new List<float>();

        keyTimes.Add(0f);

        int iColor = 0;
        int iAlpha = 0;

        // Merges the two key lists like a sorted merge; e.g. colour keys at 0, 0.5, 1 and alpha
        // keys at 0, 1 give keyTimes 0, 0.5, 1, with the duplicate times at 0 and 1 added once.
        while(iColor < colorKeys.Length || iAlpha < alphaKeys.Length)
        {
            float colorTime = iColor < colorKeys.Length ? colorKeys[iColor].time : 1f;
            float alphaTime = iAlpha < alphaKeys.Length ? alphaKeys[iAlpha].time : 1f;

            //The lowest time from both lists or 1.
            float time = Mathf.Min(colorTime, alphaTime);

            if(time > keyTimes[keyTimes.Count-1])
                keyTimes.Add(time);
            
            //Advance key pointers.
            for(; iColor < colorKeys.Length && time >= colorKeys[iColor].time-0.001f; ++iColor);

            // Like the colour loop above, skips every key at or within 0.001 of the current time,
            // so near-duplicate keys yield a single row.
            for(; iAlpha < alphaKeys.Length && time >= alphaKeys[iAlpha].time-0.001f; ++iAlpha);
        }

        // Forces a last row at 1 so the grid spans the full rect even when the last key is
        // earlier.
        if(keyTimes[keyTimes.Count-1] < 1f)
        {
            keyTimes.Add(1f);
        }

        //Add vertices from gradient key points.
        for(int i=0; i < keyTimes.Count; ++i)
        {
            float t = keyTimes[i];
            Color32 c = Gradient.Evaluate(t);

            for(int j=0; j < BottomSegments; ++j)
            {
                // p runs 0..1 across the columns, so BottomSegments must be at least 2.
                float p = ((float)j / (float)(BottomSegments-1));
                Vector2 offset = Vector2.zero;

                if(maxNorth > minNorth)
                {
                    float angRads = Mathf.Lerp (BottomAngFrom, BottomAngTo, p) * Mathf.Deg2Rad;
                    // The cosine is normalised into 0..1 by the extents and scaled; e.g. -90° to
                    // 90° gives extents 0..1, so with three columns the middle one rises the full
                    // BottomArcHeight while the ends stay put.
                    offset.y += BottomArcHeight * (Mathf.Cos(angRads) - minNorth) / (maxNorth - minNorth);
                }

                vertices.Add(new UIVertex()
                {
                    position = r.Lerp(p, t) + offset,
                    color = c * color});
            }
        }

        for(int i=0; i < keyTimes.Count-1; ++i)
        {
            for(int j=0; j < BottomSegments-1; ++j)
            {
                /*
                 * | |
                 * -----a--b-----
                 * -----c--d-----
                 * | |
                 */
                int ia = (j) + (i)*BottomSegments;
                // Vertices were added row by row, so an index is column + row·BottomSegments; e.g.
                // with 3 columns the cell at row 1, column 0 uses 3, 4, 6 and 7.
                int ib = (j+1) + (i)*BottomSegments;
                int ic = (j) + (i+1)*BottomSegments;
                int id = (j+1) + (i+1)*BottomSegments;

                // Triangles a-d-c and a-b-d split each cell along its a-d diagonal.
                indices.Add(ia);
                indices.Add(id);
                indices.Add(ic);

                indices.Add(ia);
                indices.Add(ib);
                indices.Add(id);
            }
        }

        vh.AddUIVertexStream(vertices, indices);
    }

    /// <summary>
    /// Same whole-turn shift and inclusive range test as Arc, applied to the bottom sweep.
    /// </summary>
    bool AnglePasses(float angle)
    {
        angle -= Mathf.Round ((((BottomAngFrom + BottomAngTo) / 2f) - angle) / 360f) * 360f;

        return BottomAngFrom <= angle && BottomAngTo >= angle;
    }
}
