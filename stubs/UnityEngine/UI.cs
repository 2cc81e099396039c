// Stand-in for Unity's UI, events and event-system types (UnityEngine.UI, .Events, .EventSystems), written for
// this project: state only, no drawing; Engine.Look prints it and Engine.Click/Type/Drag send the pointer events.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.RemoveAll(l => l.Equals(call));

        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray())
                listener();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => listeners.RemoveAll(l => l.Equals(call));

        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToArray())
                listener(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position;
        public int pointerId;
        public bool dragging;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        internal override void CopyFrom(Component original)
        {
            base.CopyFrom(original);
            color = ((Graphic)original).color;
        }
    }

    public class Text : Graphic
    {
        public string text = "";

        internal override void CopyFrom(Component original)
        {
            base.CopyFrom(original);
            text = ((Text)original).text;
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        internal override void CopyFrom(Component original)
        {
            base.CopyFrom(original);
            sprite = ((Image)original).sprite;
        }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;

        internal override void CopyFrom(Component original)
        {
            base.CopyFrom(original);
            interactable = ((Selectable)original).interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// Checks only interactable, unlike Unity's Button, which also ignores a click while the
        /// object is inactive or the button disabled, or when it comes from any mouse button but
        /// the left one. The same holds for Toggle below.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
                isOn = !isOn;
        }

        internal override void CopyFrom(Component original)
        {
            base.CopyFrom(original);
            on = ((Toggle)original).on;
        }
    }

    public class InputField : Selectable
    {
        private string value = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get => value;
            // Fires onValueChanged even when the new text equals the old, unlike Unity's
            // InputField, which returns early on an equal value.
            set
            {
                this.value = value ?? "";
                onValueChanged.Invoke(this.value);
            }
        }

        internal override void CopyFrom(Component original)
        {
            base.CopyFrom(original);
            value = ((InputField)original).value;
        }
    }
}
