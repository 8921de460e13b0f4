// Stand-in for UnityEngine.EventSystems: the current EventSystem, pointer event data and the handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    /// <summary>The base of the UI components, with the engine callbacks as protected virtuals.</summary>
    public abstract class UIBehaviour : MonoBehaviour {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>
    /// Tracks the selected object. Nothing is drawn, so no raycaster ever reports a hit: the pointer is
    /// never over a UI element, and the host delivers presses through Button.onClick.
    /// </summary>
    public class EventSystem : UIBehaviour {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        static EventSystem() {
            Engine.Resetting += () => { systems.Clear(); current = null; };
        }

        public static EventSystem current { get; set; }

        public int pixelDragThreshold { get; set; } = 10;

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selection) => selected = selection;

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        public bool IsPointerOverGameObject(int pointerId) => false;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();

        protected override void OnEnable() {
            base.OnEnable();
            systems.Add(this);
            if (current == null) current = this;
        }

        protected override void OnDisable() {
            systems.Remove(this);
            if (current == this) current = systems.Count > 0 ? systems[0] : null;
            base.OnDisable();
        }
    }

    public struct RaycastResult {
        public GameObject gameObject { get; set; }
        public float distance;
    }

    public class BaseEventData {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        protected EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler {
        void OnPointerUp(PointerEventData eventData);
    }

    /// <summary>Receives the events of the object; the project only checks for its presence.</summary>
    public class EventTrigger : MonoBehaviour { }
}
