using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of BatchProcessSystem.BatchDeal. The sign names the operation, which reads only the
/// fields it needs.
/// </summary>
public class BatchParam
{
    public string sign;

    public Transform targetTr;
    public RectTransform targetRt;
    public Transform parent;
    public GameObject targetGo;

    // Position, scale or anchored position
    public float x;
    public float y;
    public float z;

    public bool booleanValue;

    public Image image;
    public Sprite sprite;
    public Color color;

    public CanvasGroup cg;
    public float alpha;

    // Sorting order
    public Renderer renderer;
    public Canvas canvas;
    public int intValue;

    public Vector2 anchorMin;
    public Vector2 anchorMax;
    public Vector2 pivot;
}
