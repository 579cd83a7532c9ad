/*
 * Draws a rectangle with a separate radius per corner, or with Invert set, only the small areas
 * between each corner and its rounding curve. For each of the four corners it adds either a
 * quarter circle of Segments points centred one radius in from the corner, or the bare corner
 * point when the radius is zero. Stitch fans triangles over a run of vertices: normal mode fans
 * the whole outline from vertex 0 at once, while inverted mode fans each corner's run from its own
 * corner point.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RoundedRectangle : MaskableGraphic
{
    public bool Invert = false;
    public int Segments = 8;
    /// <summary>
    /// Indexed by corner in loop order i = 0..3, so it must hold at least four entries.
    /// </summary>
    public float[] CornerRadii = new float[]{30f, 30f, 30f, 30f};

    List<UIVertex> vertices = new List<UIVertex>();
    List<int> indices = new List<int>();

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        RectTransform rt = rectTransform;
        Rect r = rt.rect;
        vh.Clear();

        for(int i = 0; i < 4; ++i)
        {
            // As (north, east) the corners run i=0 (1,1), i=1 (1,0), i=2 (0,0), i=3 (0,1).
            float north = i < 2 ? 1 : 0;
            float east = i == 0 || i == 3 ? 1 : 0;

            Vector2 corner = r.Lerp(north, east);
            float radius = CornerRadii[i];

            if(radius > 0f)
            { 
                int firstVert = vertices.Count;

                if(Invert)
                {
                    vertices.Add(new UIVertex(){position = corner, color = color});
                }

                for(int j = 0; j < Segments; ++j)
                {
                    // Each corner sweeps its own quarter turn, from i·90° to (i+1)·90°; dividing
                    // by Segments-1 lands the last point on the end angle, so Segments must be at
                    // least 2.
                    float angRads = (i + (float)j / (float)(Segments-1)) * Mathf.PI / 2f;
                    float sin = Mathf.Sin(angRads);
                    float cos = Mathf.Cos(angRads);

                    // Subtracting 2·flag−1 moves the quarter circle's centre one radius inward on
                    // each axis; e.g. at i=0 the centre is corner − (radius, radius).
                    vertices.Add(new UIVertex()
                                    {position = corner +
                                    new Vector2(radius * (sin - (north*2f - 1f)),
                                    radius * (cos - (east*2f - 1f))),
                        color = color});
                }

                if(Invert)
                {
                    // Each corner gets its own fan starting at the corner point, so the four
                    // shapes stay separate.
                    Stitch(firstVert, vertices.Count);
                }
            }
            else if(!Invert)
            {
                vertices.Add(new UIVertex(){position = corner, color = color});
            }
        }

        if(!Invert)
        {
            // In normal mode the vertices form one convex outline, so a single fan from vertex 0
            // fills it.
            Stitch(0, vertices.Count);
        }

        vh.AddUIVertexStream(vertices, indices);

        vertices.Clear();
        indices.Clear();
    }

    void Stitch(int vfrom, int vto)
    {
        for(int i=vfrom+2; i < vto; ++i)
        {
            indices.Add(vfrom);
            indices.Add(i-1);
            indices.Add(i);
        }
    }
}
