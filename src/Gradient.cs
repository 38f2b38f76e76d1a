/*
 * Recolors text vertices by height. ModifyMesh finds the lowest and highest vertex y and turns
 * each vertex height into a fraction from 0 to 1. CenterColor then maps that fraction to a color
 * between bottomColor and topColor, and center sets the fraction at which the blend passes the
 * midpoint color.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary> 渐变颜色 </summary>
[RequireComponent(typeof(Text))]
[AddComponentMenu("UI/Effects/TextGradient")]
public class Gradient : BaseMeshEffect
{
    public Color32 topColor = Color.white;
    public Color32 bottomColor = Color.black;

    [Range(0f, 1f)]
    public float center = 0.5f;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        int count = vh.currentVertCount;
        if (count == 0)
        {
            return;
        }
        List<UIVertex> VertexList = new List<UIVertex>();
        for (int i = 0; i < count; i++)
        {
            UIVertex uiVertex = new UIVertex();
            vh.PopulateUIVertex(ref uiVertex, i);
            VertexList.Add(uiVertex);
        }

        // Both bounds start at the first vertex and widen as the loop finds higher or lower
        // vertices.
        float top_y = VertexList[0].position.y;
        float bottom_y = VertexList[0].position.y;
        for (int i = 1; i < count; i++)
        {
            float positionY = VertexList[i].position.y;
            if (positionY > top_y)
                top_y = positionY;
            else if (positionY < bottom_y)
                bottom_y = positionY;
        }
        float height_y = top_y - bottom_y;
        for (int i = 0; i < count; i++)
        {
            UIVertex uiVertex = VertexList[i];
            Color32 color = CenterColor(bottomColor, topColor, (uiVertex.position.y - bottom_y) / height_y);
            uiVertex.color = color;
            vh.SetUIVertex(uiVertex, i);
        }
    }

    /// <summary>
    /// bc and tc are used only in the end cases; the blends read the fields directly. With center
    /// 0.25 and time 0.5, t = (0.5-0.25)/0.75 ≈ 0.33 between the midpoint color and topColor. With
    /// time 0.1, t = 0.4 between bottomColor and the midpoint.
    /// </summary>
    Color32 CenterColor(Color32 bc, Color32 tc, float time)
    {
        if (center == 0)
        {
            return bc;
        }

        if (center == 1)
        {
            return tc;
        }

        // The midpoint color is always an even mix of the two ends; center only changes where
        // along the text it is reached.
        Color32 newColor = Color32.Lerp(bottomColor, topColor, 0.5f);
        Color32 resultColor = tc;
        if (time < center)
        {
            resultColor = Color32.Lerp(bottomColor, newColor, time / center);
        }
        else
        {
            resultColor = Color32.Lerp(newColor, topColor, (time - center) / (1f - center));
        }

        return resultColor;
    }
}
