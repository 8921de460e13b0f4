// Stand-in for UnityEngine.UI's layout components (CanvasScaler, layout groups, ContentSizeFitter): settings only, no layout pass.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public float matchWidthOrHeight { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    /// <summary>
    /// These groups are empty, so children are never laid out, unlike Unity, where the group
    /// positions and sizes them.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour { }
}
