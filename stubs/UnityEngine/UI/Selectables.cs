// Stands in for the Unity engine's UnityEngine.UI controls (Button, Slider, InputField): they keep
// their state and raise their events as Unity does. Dispatch (EventSystems) clicks and types.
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

    public class Slider : Selectable {
        public class SliderEvent : UnityEvent<float> { }
        private float current;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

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
