/*
 * Draws the region between a circular arc from AngFrom to AngTo and its chord as a triangle fan,
 * scaled so the arc's own extents fill the rect. OnPopulateMesh first finds the smallest and
 * largest sine and cosine the arc reaches, then places Segments points along it and normalises
 * each into 0..1 against those extents before mapping into the rect. AnglePasses decides whether
 * an axis direction lies inside the sweep, so an extreme reached mid-arc is counted even when
 * neither endpoint reaches it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Arc : MaskableGraphic
{
    public float AngFrom = 0f;
    public float AngTo = 360f;
    public int Segments = 64;

    List<UIVertex> vertices = new List<UIVertex>();
    List<int> indices = new List<int>();

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        RectTransform rt = rectTransform;
        Rect r = rt.rect;
        vh.Clear();

        float northFrom = Mathf.Sin(AngFrom * Mathf.Deg2Rad);
        float northTo = Mathf.Sin(AngTo * Mathf.Deg2Rad);
        float eastFrom = Mathf.Cos(AngFrom * Mathf.Deg2Rad);
        float eastTo = Mathf.Cos(AngTo * Mathf.Deg2Rad);

        // An axis inside the sweep sets the extent to ±1; e.g. 200° to 340° has endpoint sines of
        // about -0.34 each, but 270° lies between them, so minNorth is -1.
        float minNorth = AnglePasses(270f) ? -1f : Mathf.Min (northFrom, northTo);
        float maxNorth = AnglePasses(90f) ? 1f : Mathf.Max (northFrom, northTo);
        float minEast = AnglePasses(180f) ? -1f : Mathf.Min (eastFrom, eastTo);
        float maxEast = AnglePasses(0f) ? 1f : Mathf.Max (eastFrom, eastTo);

        for(int i = 0; i < Segments; ++i)
        {
            // Dividing by Segments-1 puts the last point exactly on AngTo, so Segments must be at
            // least 2.
            float angDegs = Mathf.Lerp (AngFrom, AngTo, (float)i / (float)(Segments-1));
            float angRads = angDegs*Mathf.Deg2Rad;
            float north = Mathf.Sin(angRads);
            float east = Mathf.Cos(angRads);

            vertices.Add(new UIVertex()
                            {position = r.Lerp((north - minNorth) / (maxNorth - minNorth), (east - minEast) / (maxEast - minEast)),
                            color = color});

            // Fans from the first arc point, so n points give n-2 triangles covering the area up
            // to the chord.
            if(i >= 2)
            {
                indices.Add(0);
                indices.Add(i-1);
                indices.Add(i);
            }
        }

        vh.AddUIVertexStream(vertices, indices);

        // The lists are fields reused on every rebuild, so they are emptied after the mesh takes
        // them.
        vertices.Clear();
        indices.Clear();
    }
    
    bool AnglePasses(float angle)
    {
        // Subtracts a whole number of turns chosen from the angle's distance to the sweep
        // midpoint, then tests the range inclusively; e.g. AngFrom 200, AngTo 340, angle 270 gives
        // a shift of 0 and passes.
        angle -= Mathf.Round ((((AngFrom + AngTo) / 2f) - angle) / 360f) * 360f;

        return AngFrom <= angle && AngTo >= angle;
    }

}
