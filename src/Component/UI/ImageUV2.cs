/*
 * Draws the sprite as one quad stretched over the rect, without calling the base Image mesh code,
 * and fills a second UV channel with 0..1 corner coordinates across the rect alongside the
 * sprite's atlas UVs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Sprites;
using UnityEngine.UI;

public class ImageUV2 : Image
{
    List<UIVertex> vertices = new List<UIVertex>();
    List<int> indices = new List<int>();

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        RectTransform rt = rectTransform;
        Rect r = rt.rect;

        // Outer UVs give the sprite's region within its texture; with no sprite every UV collapses
        // to zero.
        Vector4 border = sprite != null ? DataUtility.GetOuterUV(sprite) : Vector4.zero;

        Rect uvRect = Rect.MinMaxRect(border.x, border.y, border.z, border.w);

        vh.Clear();

        for(int i = 0; i < 4; ++i)
        {
            // i%2 and i/2 give corners (0,0), (1,0), (0,1), (1,1) for i = 0..3.
            Vector2 pos = new Vector2(i%2, i/2);
            vertices.Add(new UIVertex()
                            {
                            position = r.Lerp(pos),
                            uv0 = uvRect.Lerp(pos),
                            uv1 = pos,
                            color = color});
        }

        // Triangles 0-1-3 and 0-3-2 split the quad along the diagonal from corner (0,0) to (1,1).
        indices.Add(0);
        indices.Add(1);
        indices.Add(3);

        indices.Add(0);
        indices.Add(3);
        indices.Add(2);
       

        vh.AddUIVertexStream(vertices, indices);

        vertices.Clear();
        indices.Clear();
    }
}
