// Stand-in for UnityEngine.Canvas and CanvasGroup: they keep their settings and draw nothing.
namespace UnityEngine {
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
    }

    /// <summary>Alpha and interaction for a subtree of UI; Selectable.IsInteractable reads interactable.</summary>
    public sealed class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
