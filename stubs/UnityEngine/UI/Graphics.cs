// Stand-in for UnityEngine.UI's graphics (Graphic, Image, RawImage): they keep colour, sprite, fill and material, and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour {
        Color colorValue = Color.white;
        Material materialValue;

        public virtual Color color { get => colorValue; set => colorValue = value; }

        public virtual Material material { get => materialValue; set => materialValue = value; }

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Marks the graphic for a rebuild; there is no mesh to rebuild here.</summary>
        public virtual void SetAllDirty() {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty() { }

        public virtual void SetMaterialDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic {
        Sprite spriteValue;
        Sprite overrideSpriteValue;
        float fill = 1f;

        public Sprite sprite { get => spriteValue; set => spriteValue = value; }

        /// <summary>Shown instead of sprite while set; reads back the sprite that is shown.</summary>
        public Sprite overrideSprite { get => overrideSpriteValue != null ? overrideSpriteValue : spriteValue; set => overrideSpriteValue = value; }

        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }

        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }
}
