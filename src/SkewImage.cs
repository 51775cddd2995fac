/*
 * A UI Image that draws one quad whose corners are shifted by four skew factors, each scaled by
 * the rect's width or height. Corners are taken relative to the pivot, coloured with the image
 * colour and, when a sprite is set, given its UV coordinates 0 to 3.
 */
using System.Collections.Generic;
using System;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(RectTransform))]
[AddComponentMenu("UI/SkewImage")]
[ExecuteInEditMode]
public class SkewImage : UnityEngine.UI.Image {
    public float skewTop;
    public float skewBottom;
    public float skewLeft;
    public float skewRight;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        List<UIVertex> verts = new List<UIVertex>();
        Vector2 v1 = Vector2.zero;
        Vector2 v2 = Vector2.one;

        // Subtracting the pivot and scaling by the rect size gives local corners, e.g. pivot
        // (0.5,0.5) on a 200 by 100 rect gives v1 (-100,-50) and v2 (100,50).
        v1.x -= rectTransform.pivot.x;
        v1.y -= rectTransform.pivot.y;

        v2.x -= rectTransform.pivot.x;
        v2.y -= rectTransform.pivot.y;

        v1.x *= rectTransform.rect.width;
        v1.y *= rectTransform.rect.height;

        v2.x *= rectTransform.rect.width;
        v2.y *= rectTransform.rect.height;

        var width = v2.x - v1.x;
        // Width-based deltas move the top or bottom corners vertically in opposite directions,
        // tilting that edge: width 200 and skewTop 0.2 raise the top-left by 20 and lower the
        // top-right by 20; height-based deltas shift left and right corners horizontally the same
        // way.
        var deltaTop = width * skewTop / 2;
        var deltaBottom = width * skewBottom / 2;

        var height = v2.y - v1.y;
        var deltaRight = height * skewRight / 2;
        var deltaLeft = height * skewLeft / 2;

        vh.Clear();
        UIVertex simpleVert = UIVertex.simpleVert;
        // Corners go clockwise from bottom-left, paired with sprite UV indices 0, 2, 3 and 1.
        simpleVert.position = new Vector2(v1.x + deltaLeft, v1.y + deltaBottom);
        simpleVert.color = color;
        if (sprite != null) {
            simpleVert.uv0 = sprite.uv[0];
        }
        verts.Add(simpleVert);

        simpleVert.position = new Vector2(v1.x - deltaLeft, v2.y + deltaTop);
        simpleVert.color = color;
        if (sprite != null) {
            simpleVert.uv0 = sprite.uv[2];
        }
        verts.Add(simpleVert);

        simpleVert.position = new Vector2(v2.x - deltaRight, v2.y - deltaTop);
        simpleVert.color = color;
        if (sprite != null) {
            simpleVert.uv0 = sprite.uv[3];
        }
        verts.Add(simpleVert);

        simpleVert.position = new Vector2(v2.x + deltaRight, v1.y - deltaBottom);
        simpleVert.color = color;
        if (sprite != null) {
            simpleVert.uv0 = sprite.uv[1];
        }
        verts.Add(simpleVert);

        UIVertex[] quad = new UIVertex[4];
        // The list holds exactly four vertices, so this adds one quad.
        for (int i = 0; i < verts.Count; i += 4) {
            verts.CopyTo(i, quad, 0, 4);
            vh.AddUIVertexQuad(quad);
        }
    }
}
