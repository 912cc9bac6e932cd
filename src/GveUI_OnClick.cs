/*
 * Adds a click forwarder to a GameObject: Add attaches a new component holding either a handler
 * that gets the object and a stored data value, or a parameterless action, and OnPointerClick
 * calls whichever is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GveUI_OnClick : MonoBehaviour, IPointerClickHandler
{
    public delegate void OnClickHandler(GameObject gameObject, object data);

    public OnClickHandler OnClick;

    object data;
    System.Action OnClickAction;

    public static GveUI_OnClick Add(GameObject gameObject, object data, OnClickHandler OnClick)
    {
        var r = gameObject.AddComponent<GveUI_OnClick>();
        r.OnClick = OnClick;
        r.OnClickAction = null;
        r.data = data;
        return r;
    }

    public static GveUI_OnClick Add(GameObject gameObject, System.Action OnClick)
    {
        var r = gameObject.AddComponent<GveUI_OnClick>();
        r.OnClick = null;
        r.OnClickAction = OnClick;
        r.data = null;
        return r;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Both run if the public OnClick field is assigned after the action overload, the handler
        // first.
        if (OnClick != null)
        {
            OnClick(gameObject, data);
        }
        if (OnClickAction != null)
        {
            OnClickAction();
        }
    }
}
