// Stands in for the Unity engine's UnityEngine.UI graphics (Text, Image, outline effects): they keep
// what the code sets and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
    }

    public class Image : MaskableGraphic {
        private Sprite shownInstead;
        public Sprite sprite { get; set; }
        /** Shown instead of sprite while set; reads back as sprite when not set. */
        public Sprite overrideSprite { get { return shownInstead != null ? shownInstead : sprite; } set { shownInstead = value; } }
        /** The part of a filled image shown, 0..1. */
        public float fillAmount { get; set; } = 1;
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }
}
