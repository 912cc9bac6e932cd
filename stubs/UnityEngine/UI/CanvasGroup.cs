// Stands in for the Unity engine's CanvasGroup: a layout puts one where the objects below it are not
// to be hit by the pointer (blocksRaycasts=false); Dispatch then sends them no pointer events.
namespace UnityEngine {
    public sealed class CanvasGroup : Behaviour {
        public bool blocksRaycasts { get; set; } = true;
    }
}
