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
    /// never over a UI element, and the host delivers presses through Button.onClick or ExecuteEvents.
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
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Unity's pointer-event dispatch, for the host: sends an event to the enabled handlers of one object.</summary>
    public static class ExecuteEvents {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } =
            (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));

        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } =
            (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));

        public static T ValidateEventData<T>(BaseEventData data) where T : class => data as T;

        /// <summary>Calls the functor on each active and enabled component of target that implements T; true if any did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
            if (target == null) return false;
            bool handled = false;
            foreach (var c in target.GetComponents<Component>()) {
                if (!(c is T handler) || c is Behaviour b && !b.isActiveAndEnabled) continue;
                handled = true;
                try {
                    functor(handler, eventData);
                }
                catch (System.Exception e) {
                    Debug.LogException(e);
                }
            }
            return handled;
        }

        /// <summary>Sends the event to the first object, from root upward, that handles it; returns that object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent) {
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            }
            return null;
        }
    }

    /// <summary>Receives the events of the object; the project only checks for its presence.</summary>
    public class EventTrigger : MonoBehaviour { }
}
