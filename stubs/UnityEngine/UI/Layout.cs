// Stands in for the Unity engine's UnityEngine.UI layout components and ScrollRect: they keep the
// sizes and positions the code sets and lay nothing out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour {
        public virtual float preferredWidth { get; set; } = -1;
        public virtual float preferredHeight { get; set; } = -1;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour {
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }
}
