// Stands in for the Unity engine's input module: sends one finger's pointer events to the UI,
// and types into input fields. The Player and the tests call it; the game's code does not.
//
//   Dispatch.Press(go[, at])   finger down over go, at the screen point at (else at go's position):
//                              OnPointerEnter on go and each parent, then OnPointerDown on the
//                              first object from go upwards that has an IPointerDownHandler (else
//                              the first IPointerClickHandler takes the press); the first
//                              IDragHandler from go upwards is readied.
//   Dispatch.Drag(go, delta)   finger moves by delta (pixels) and is now over go, or over no object
//                              when go is null (enter/exit as the object under it changes); once
//                              it is EventSystem.pixelDragThreshold from the press point the drag
//                              begins (OnBeginDrag; a pressed object other than the dragged one
//                              gets OnPointerUp and loses the click), then OnDrag.
//   Dispatch.Release(go)       finger up over go (or none): OnPointerUp on the pressed object,
//                              OnPointerClick on it when it is also go's click handler and has not
//                              lost the click (eventData.dragging tells a click that ends a drag),
//                              OnEndDrag when dragging, then OnPointerExit.
//   Dispatch.Click(go[, at])   Press then Release on go, as a tap. A Button is itself a click
//                              handler (its onClick), so "click" works on a Button too.
//   Dispatch.Type(go, text)    selects all of go's InputField (as focusing it does), then types text
//                              over it one character at a time: each goes through onValidateInput
//                              (a '\0' answer drops it), and each change through onValueChanged;
//                              then onEndEdit with the whole text. An inactive or non-interactable
//                              field takes nothing: false.
//
// Unless a point is given, the finger is at go's transform position (x, y), Dispatch.Position(go):
// on a screen-space canvas that is the screen point. pointerCurrentRaycast is the object under the
// finger, pointerPressRaycast the pressed one, and EventSystem.RaycastAll answers the object under
// the finger. As in Unity, events go to the object under the finger and its parents only, to enabled
// components on active objects; an object inside a CanvasGroup that doesn't block raycasts takes
// none (the finger is on the object behind it: a list that picks its items itself, GveUI_ScrollList,
// has its items in such a group). One finger (pointer id 0) at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
    public static class Dispatch {
        private static PointerEventData pointer;
        private static GameObject entered;

        public static void Click(GameObject go, Vector2? at = null) {
            Press(go, at);
            Release(go);
        }

        public static void Press(GameObject go, Vector2? at = null) {
            pointer = new PointerEventData(EventSystem.current);
            MoveOver(go, at ?? Position(go));
            pointer.pressPosition = pointer.position;
            pointer.pointerPressRaycast = pointer.pointerCurrentRaycast;
            pointer.eligibleForClick = true;
            pointer.dragging = false;
            pointer.pointerPress = ExecuteHierarchy<IPointerDownHandler>(go, h => h.OnPointerDown(pointer))
                ?? GetEventHandler<IPointerClickHandler>(go);
            pointer.pointerDrag = GetEventHandler<IDragHandler>(go);
        }

        public static void Drag(GameObject go, Vector2 delta) {
            MoveOver(go, pointer.position + delta);
            if (pointer.pointerDrag == null) return;
            int threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 0;
            if (!pointer.dragging && (pointer.position - pointer.pressPosition).sqrMagnitude >= threshold * threshold) {
                Execute<IBeginDragHandler>(pointer.pointerDrag, h => h.OnBeginDrag(pointer));
                pointer.dragging = true;
            }
            if (!pointer.dragging) return;
            if (pointer.pointerPress != pointer.pointerDrag) {
                Execute<IPointerUpHandler>(pointer.pointerPress, h => h.OnPointerUp(pointer));
                pointer.eligibleForClick = false;
                pointer.pointerPress = null;
            }
            Execute<IDragHandler>(pointer.pointerDrag, h => h.OnDrag(pointer));
        }

        public static void Release(GameObject go) {
            MoveOver(go, pointer.position);
            Execute<IPointerUpHandler>(pointer.pointerPress, h => h.OnPointerUp(pointer));
            GameObject clicked = GetEventHandler<IPointerClickHandler>(go);
            if (clicked != null && clicked == pointer.pointerPress && pointer.eligibleForClick) {
                Execute<IPointerClickHandler>(clicked, h => h.OnPointerClick(pointer));
            }
            pointer.eligibleForClick = false;
            pointer.pointerPress = null;
            if (pointer.pointerDrag != null && pointer.dragging) Execute<IEndDragHandler>(pointer.pointerDrag, h => h.OnEndDrag(pointer));
            pointer.pointerDrag = null;
            pointer.dragging = false;
            MoveOver(null, pointer.position);
        }

        public static bool Type(GameObject go, string text) {
            InputField field = go.GetComponent<InputField>();
            if (!field.isActiveAndEnabled || !field.interactable) return false;
            field.text = "";
            foreach (char typed in text) {
                char c = field.onValidateInput != null ? field.onValidateInput(field.text, field.text.Length, typed) : typed;
                if (c != '\0') field.text += c;
            }
            field.onEndEdit.Invoke(field.text);
            return true;
        }

        /** Where the finger is on go unless a point is given: its transform position (x, y). */
        public static Vector2 Position(GameObject go) {
            Vector3 p = go.transform.position;
            return new Vector2(p.x, p.y);
        }

        /** The finger is now over go at position: exits up from the object it left, and enters up
         * from go, each up to (not including) the parent the two share. */
        private static void MoveOver(GameObject go, Vector2 position) {
            pointer.position = position;
            pointer.pointerCurrentRaycast = new RaycastResult { gameObject = go };
            GameObject left = entered;
            if (left == go) return;
            entered = go;
            SendUp<IPointerExitHandler>(left, go, h => h.OnPointerExit(pointer));
            SendUp<IPointerEnterHandler>(go, left, h => h.OnPointerEnter(pointer));
        }

        private static void SendUp<T>(GameObject from, GameObject other, Action<T> send) where T : class, IEventSystemHandler {
            for (Transform t = from != null ? from.transform : null; t != null; t = t.parent) {
                if (other != null && other.transform.IsChildOf(t)) return;
                Execute(t.gameObject, send);
            }
        }

        private static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler {
            CanvasGroup group = go.GetComponentInParent<CanvasGroup>();
            if (group != null && !group.blocksRaycasts) return new List<T>();
            return go.GetComponents<Component>().OfType<T>()
                .Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
        }

        private static bool Execute<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler {
            if (go == null) return false;
            List<T> handlers = Handlers<T>(go);
            handlers.ForEach(send);
            return handlers.Count > 0;
        }

        /** The first object from go upwards that has a T handler, or null. */
        private static GameObject GetEventHandler<T>(GameObject go) where T : class, IEventSystemHandler {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) {
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            }
            return null;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler {
            GameObject handler = GetEventHandler<T>(go);
            Execute(handler, send);
            return handler;
        }
    }
}
