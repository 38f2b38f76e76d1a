/*
 * Unity's EventSystem calls these handlers for drag, click, press, release, enter and exit on this
 * object's GameObject. Each handler forwards the PointerEventData to a multicast delegate that Lua
 * fills through the Add…Listener methods, which the LuaCallCSharp attribute and the generated wrap
 * expose. Press and release each raise two delegates in a fixed order, so pointer listeners run
 * before click-begin and click-end listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using XLua;

/// <summary>
/// Hands the engine's pointer and drag events to listeners added from Lua. Click begin and end
/// come with pointer down and up.
/// </summary>
[LuaCallCSharp]
public class TouchEventCom : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler,
    IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Each delegate is null until a listener is added, which is why every handler invokes it with
    /// ?.
    /// </summary>
    UnityAction<PointerEventData> onDragBegin;
    UnityAction<PointerEventData> onDrag;
    UnityAction<PointerEventData> onDragEnd;
    UnityAction<PointerEventData> onClick;
    UnityAction<PointerEventData> onClickBegin;
    UnityAction<PointerEventData> onClickEnd;
    UnityAction<PointerEventData> onPointerDown;
    UnityAction<PointerEventData> onPointerUp;
    UnityAction<PointerEventData> onPointerEnter;
    UnityAction<PointerEventData> onPointerExit;

    /// <summary>
    /// += on a null delegate simply assigns it. The same action added twice runs twice per event.
    /// </summary>
    public void AddDragBeginListener(UnityAction<PointerEventData> action)
    {
        onDragBegin += action;
    }

    public void AddDragListener(UnityAction<PointerEventData> action)
    {
        onDrag += action;
    }

    public void AddDragEndListener(UnityAction<PointerEventData> action)
    {
        onDragEnd += action;
    }

    public void AddClickListener(UnityAction<PointerEventData> action)
    {
        onClick += action;
    }

    public void AddClickBeginListener(UnityAction<PointerEventData> action)
    {
        onClickBegin += action;
    }

    public void AddClickEndListener(UnityAction<PointerEventData> action)
    {
        onClickEnd += action;
    }

    public void AddPointerDownListener(UnityAction<PointerEventData> action)
    {
        onPointerDown += action;
    }

    public void AddPointerUpListener(UnityAction<PointerEventData> action)
    {
        onPointerUp += action;
    }

    public void AddPointerEnterListener(UnityAction<PointerEventData> action)
    {
        onPointerEnter += action;
    }

    public void AddPointerExitListener(UnityAction<PointerEventData> action)
    {
        onPointerExit += action;
    }

    /// <summary>
    /// The EventSystem sends drag begin once a pointer pressed on this object moves past its drag
    /// threshold.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        onDragBegin?.Invoke(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        onDrag?.Invoke(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        onDragEnd?.Invoke(eventData);
    }

    /// <summary>
    /// Unity sends the click after pointer up, and only when press and release fall on the same
    /// object, so onClick runs after onPointerUp and onClickEnd.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        onClick?.Invoke(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onPointerDown?.Invoke(eventData);
        // For the same event data, click-begin listeners run after pointer-down listeners.
        onClickBegin?.Invoke(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onPointerUp?.Invoke(eventData);
        // Click end follows pointer up. Unlike onClick, it is raised even when the release lands
        // off the object, because Unity sends pointer up to the pressed object.
        onClickEnd?.Invoke(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Enter and exit come from hover tracking and need no press.
        onPointerEnter?.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onPointerExit?.Invoke(eventData);
    }
}
