// Stands in for the Unity engine's UnityEngine.EventSystems: the event system, its input
// modules, the pointer event data and the handler interfaces that the game's UI implements.
// The pointer events themselves are sent by Dispatch (Dispatch.cs).
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour {
        /** The last enabled event system (Unity keeps one per scene). */
        public static EventSystem current { get; set; }
        /** Pixels a pointer must move before a press turns into a drag. */
        public int pixelDragThreshold { get; set; } = 10;

        private void OnEnable() { current = this; }
        private void OnDisable() { if (current == this) current = null; }

        /** Headless there is no picture to hit: the only object under a pointer is the one that
         * Dispatch is pressing or releasing on, so that is the one result. */
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
            raycastResults.Clear();
            if (eventData.pointerCurrentRaycast.gameObject != null) raycastResults.Add(eventData.pointerCurrentRaycast);
        }
    }

    public abstract class BaseInputModule : UIBehaviour { }
    public abstract class PointerInputModule : BaseInputModule { }
    public class StandaloneInputModule : PointerInputModule { }
    public class TouchInputModule : PointerInputModule { }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        /** The object that took the press (its down handler, else its click handler). */
        public GameObject pointerPress { get; set; }
        /** The object that takes the drag events of this press. */
        public GameObject pointerDrag { get; set; }
    }

    public struct RaycastResult {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
}
