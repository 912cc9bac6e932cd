// Stands in for the Unity engine's UnityEngine.UI controls (Button, Slider, InputField): they keep
// their state and raise their events as Unity does. Dispatch (EventSystems) clicks, drags and types.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Selectable : UIBehaviour {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /** A click on an active, interactable button invokes onClick. */
        public void OnPointerClick(PointerEventData eventData) {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IPointerDownHandler, IDragHandler {
        public class SliderEvent : UnityEvent<float> { }
        private float current;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public void OnPointerDown(PointerEventData eventData) { UpdateDrag(eventData); }
        public void OnDrag(PointerEventData eventData) { UpdateDrag(eventData); }

        /** On an active, interactable slider the value is the pointer's place along its rect, left to right. */
        private void UpdateDrag(PointerEventData eventData) {
            RectTransform rt = (RectTransform)transform;
            if (!isActiveAndEnabled || !interactable || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out Vector2 local)) return;
            value = (local.x - rt.rect.xMin) / rt.rect.width;
        }

        /** Kept within 0..1; a change invokes onValueChanged. */
        public float value {
            get { return current; }
            set {
                float next = Mathf.Clamp01(value);
                if (next == current) return;
                current = next;
                onValueChanged.Invoke(next);
            }
        }
    }

    public class InputField : Selectable {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        private string current = "";
        public OnValidateInput onValidateInput { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        /** Setting a different text invokes onValueChanged; null is kept as "". */
        public string text {
            get { return current; }
            set {
                string next = value ?? "";
                if (next == current) return;
                current = next;
                onValueChanged.Invoke(next);
            }
        }
    }
}
