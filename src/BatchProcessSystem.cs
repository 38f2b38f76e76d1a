/*
 * Applies a batch of UI and transform edits in one call. Each BatchParam carries a sign string
 * that names the edit, plus the targets and values that edit needs, and BatchDeal dispatches on
 * that sign. OpType holds the accepted sign strings. The component exposes itself through the
 * static ins field set in Awake, so callers reach BatchDeal through it once the object has woken.
 * Edits run strictly in array order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

#region 类型映射表

/// <summary>
/// These are the sign strings BatchDeal matches. Callers must send the string values, such as
/// "local_pos", not the constant names, which differ from them in several cases.
/// </summary>
public class OpType
{
    public const string set_parent_tr = "set_parent_tr";
    public const string set_parent_rt = "set_parent_rt";
    public const string localPos = "local_pos";
    public const string anchoredPos = "anchored_pos";
    public const string scale = "scale";
    public const string active = "active";
    public const string sprite = "sprite";
    public const string cgAlpha = "cg_alpha";
    public const string img_color = "img_color";
    public const string set_sibling = "set_sibling";
    public const string renderer_sort = "renderer_sort";
    public const string canvas_sort = "canvas_sort";
    public const string anchor_pivot = "anchor_pivot";
}

#endregion

/// <summary>
/// 批量处理，比如设置层级顺序
/// </summary>
[LuaCallCSharp(GenFlag.No)]
public class BatchProcessSystem : MonoBehaviour
{
    /// <summary>
    /// Awake sets this field; if several instances wake, the last one to do so is the one stored.
    /// </summary>
    public static BatchProcessSystem ins;
    void Awake()
    {
        ins = this;
    }

    public void BatchDeal(BatchParam[] batchParams)
    {
        BatchParam batchParam;
        // Entries are applied in array order, so a batch can reparent an object and then position
        // it relative to its new parent. Each entry must have filled in the fields its sign reads.
        for (int i = 0, length = batchParams.Length; i < length; i++)
        {
            batchParam = batchParams[i];
            switch (batchParam.sign)
            {
                case OpType.set_parent_tr:
                    batchParam.targetTr.SetParent(batchParam.parent);
                    break;
                case OpType.set_parent_rt:
                    batchParam.targetRt.SetParent(batchParam.parent);
                    break;
                case OpType.localPos:
                    batchParam.targetTr.localPosition = new Vector3(batchParam.x, batchParam.y, batchParam.z);
                    break;
                case OpType.scale:
                    batchParam.targetTr.localScale = new Vector3(batchParam.x, batchParam.y, batchParam.z);
                    break;
                // This case goes through the RectTransform, so the position is measured from the
                // anchors and pivot rather than from the parent's origin as in local_pos.
                case OpType.anchoredPos:
                    batchParam.targetRt.anchoredPosition3D = new Vector3(batchParam.x, batchParam.y, batchParam.z);
                    break;
                case OpType.active:
                    batchParam.targetGo.SetActive(batchParam.booleanValue);
                    break;
                case OpType.sprite:
                    batchParam.image.sprite = batchParam.sprite;
                    break;
                case OpType.cgAlpha:
                    batchParam.cg.alpha = batchParam.alpha;
                    break;
                case OpType.img_color:
                    batchParam.image.color = batchParam.color;
                    break;
                // booleanValue chooses the end: true moves the object to the first sibling slot,
                // so it draws first under its parent; false moves it to the last slot, so it draws
                // on top.
                case OpType.set_sibling:
                    if (batchParam.booleanValue)
                    {
                        batchParam.targetRt.SetAsFirstSibling();
                    }
                    else
                    {
                        batchParam.targetRt.SetAsLastSibling();
                    }

                    break;
                case OpType.renderer_sort:
                    batchParam.renderer.sortingOrder = batchParam.intValue;
                    break;
                case OpType.canvas_sort:
                    batchParam.canvas.sortingOrder = batchParam.intValue;
                    break;
                // Anchors and pivot are set before the position because anchoredPosition3D is
                // measured from them; setting the position first would leave it relative to the
                // old anchors.
                case OpType.anchor_pivot:
                    batchParam.targetRt.anchorMin = batchParam.anchorMin;
                    batchParam.targetRt.anchorMax = batchParam.anchorMax;
                    batchParam.targetRt.pivot = batchParam.pivot;
                    batchParam.targetRt.anchoredPosition3D = new Vector3(batchParam.x, batchParam.y, batchParam.z);
                    break;
                // An unknown sign is only logged, and the loop continues with the next entry.
                default:
                    Debug.Log("未识别的标记" + batchParam.sign);
                    break;
            }
        }
    }

    private long GetCurMillisTime()
    {
        var ts = DateTime.Now;

        ts = ts.ToUniversalTime();

        // Ticks count 100-nanosecond units, so dividing the difference by 10000 gives
        // milliseconds.
        return (ts.Ticks - 621355968000000000) / 10000;
    }
}
