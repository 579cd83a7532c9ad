/*
 * Draws a filled circle as a triangle fan of Segments points around the rect. AddCircle is static
 * and appends into caller-supplied lists, so another mesh can add a circle to its own vertex and
 * index data; OnPopulateMesh uses it with the component's reused lists and clears them afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Circle : MaskableGraphic
{
    public int Segments = 64;

    List<UIVertex> vertices = new List<UIVertex>();
    List<int> indices = new List<int>();

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        RectTransform rt = rectTransform;
        Rect r = rt.rect;
        vh.Clear();

        AddCircle(vertices, indices, Segments, r, color);

        vh.AddUIVertexStream(vertices, indices);

        vertices.Clear();
        indices.Clear();
    }

    public static void AddCircle(List<UIVertex> vertices, List<int> indices, int segCount, Rect rect, Color color)
    {
        // Indices are offset from the starting vertex count so the fan stays valid when appended
        // after existing vertices; e.g. with 10 vertices already present the first triangle is 10,
        // 11, 12.
        int firstVertex = vertices.Count;
       for(int i = 0; i < segCount; ++i)
       {
           // Dividing by segCount stops the last point one step short of a full turn; the fan from
           // the first point closes the shape.
           float angRads = (Mathf.PI * 2f) * i / (float)segCount;
           float north = Mathf.Sin(angRads);
           float east = Mathf.Cos(angRads);
         
           vertices.Add(new UIVertex()
                           {position = rect.Lerp(0.5f + 0.5f*north, 0.5f + 0.5f*east),
                           color = color});

           if(i >= 2)
           {
               indices.Add(firstVertex);
               indices.Add(vertices.Count-2);
               indices.Add(vertices.Count-1);
           }
       }
    }
}
