// Stand-in for UnityEngine.UI's interactive controls (Selectable, Button, Slider, ScrollRect): state and events, no drawing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour {
        public bool interactable { get; set; } = true;

        public Graphic targetGraphic { get; set; }

        /// <summary>interactable, and no enclosing CanvasGroup forbids interaction.</summary>
        public virtual bool IsInteractable() {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent) {
                foreach (var group in t.GetComponents<CanvasGroup>()) {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    /// <summary>
    /// This stub handles no pointer clicks or submit events, so onClick fires only when it is
    /// invoked directly, unlike Unity's Button.
    /// </summary>
    public class Button : Selectable {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent onClickEvent = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => onClickEvent; set => onClickEvent = value; }
    }

    public class Slider : Selectable {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float minValueField;
        float maxValueField = 1f;
        float valueField;
        SliderEvent onValueChangedEvent = new SliderEvent();

        public SliderEvent onValueChanged { get => onValueChangedEvent; set => onValueChangedEvent = value; }

        public float minValue {
            get => minValueField;
            set {
                if (minValueField == value) return;
                minValueField = value;
                Set(valueField, true);
            }
        }

        public float maxValue {
            get => maxValueField;
            set {
                if (maxValueField == value) return;
                maxValueField = value;
                Set(valueField, true);
            }
        }

        /// <summary>Clamped to [minValue, maxValue]; a change invokes onValueChanged.</summary>
        public virtual float value { get => valueField; set => Set(value, true); }

        void Set(float input, bool sendCallback) {
            float v = Mathf.Clamp(input, minValueField, maxValueField);
            if (valueField == v) return;
            valueField = v;
            if (sendCallback) onValueChangedEvent.Invoke(v);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour {
        Vector2 normalized = Vector2.zero;

        public RectTransform content { get; set; }

        /// <summary>
        /// The position is only stored and content is never moved, unlike Unity, where setting it
        /// scrolls the content.
        /// </summary>
        public Vector2 normalizedPosition { get => normalized; set => normalized = value; }

        public float horizontalNormalizedPosition { get => normalized.x; set => normalized = new Vector2(value, normalized.y); }

        public float verticalNormalizedPosition { get => normalized.y; set => normalized = new Vector2(normalized.x, value); }
    }
}
