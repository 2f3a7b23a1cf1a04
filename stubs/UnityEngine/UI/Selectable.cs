// Stand-in for Unity's UnityEngine.UI Selectable, Navigation, Button, Toggle and Slider (not Unity): selection goes through the EventSystem stand-in, navigation follows the explicit links (or the nearest selectable in that direction), Button.onClick and value changes invoke their UnityEvents for real. To click a button from the host/tests: button.OnPointerClick(new PointerEventData(EventSystem.current)) or button.OnSubmit(null).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        static readonly List<Selectable> s_all = new List<Selectable>();

        /// <summary>
        /// Nothing here sets this; Unity's Selectable exposes it as the public interactable
        /// property.
        /// </summary>
        bool m_Interactable = true;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        protected override void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { base.OnEnable(); if (!s_all.Contains(this)) s_all.Add(this); }
        protected override void OnDisable()
        {
            s_all.Remove(this);
            base.OnDisable();
        }

        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.AllowsInteraction(transform);

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual Selectable FindSelectableOnLeft() => Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, new Vector3(-1, 0, 0));
        public virtual Selectable FindSelectableOnRight() => Find(navigation.selectOnRight, Navigation.Mode.Horizontal, new Vector3(1, 0, 0));
        public virtual Selectable FindSelectableOnUp() => Find(navigation.selectOnUp, Navigation.Mode.Vertical, new Vector3(0, 1, 0));
        public virtual Selectable FindSelectableOnDown() => Find(navigation.selectOnDown, Navigation.Mode.Vertical, new Vector3(0, -1, 0));

        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            var mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((mode & axis) == 0) return null;
            return FindSelectable(transform.rotation * dir);
        }

        // The nearest interactable selectable in that direction (Unity's score: dot / distance²).
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Distances run from pivot to pivot; Unity measures from this rect's edge in that
            // direction to each candidate rect's center.
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (var s in s_all)
            {
                if (s == this || s == null || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = s.transform.position - from;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }

        void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) { eventData.selectedObject = sel.gameObject; }
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        /// <summary>
        /// Both empty here; Unity's update the selection state and its colour or sprite transition.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A null event counts as a left click here; Unity reads its button unchecked, so null
            // would throw.
            if (eventData == null || eventData.button == PointerEventData.InputButton.Left) Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get => m_IsOn; set => Set(value, true); }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(m_IsOn);
        }
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData == null || eventData.button == PointerEventData.InputButton.Left) InternalToggle();
        }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float m_Value, m_Max = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }

        void Set(float input, bool notify)
        {
            // Clamped between 0 and maxValue; Unity clamps to minValue..maxValue and rounds when
            // wholeNumbers is on.
            float v = Mathf.Clamp(input, Mathf.Min(0f, m_Max), Mathf.Max(0f, m_Max));
            if (m_Value == v) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }

        // Left/right change the value by a tenth of the range; up/down navigate.
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            // A tenth of maxValue; Unity steps by a tenth of maxValue minus minValue, or by 1 with
            // whole numbers.
            float step = m_Max * 0.1f;
            if (eventData.moveDir == MoveDirection.Left && navigation.mode != Navigation.Mode.Explicit) Set(value - step, true);
            else if (eventData.moveDir == MoveDirection.Right && navigation.mode != Navigation.Mode.Explicit) Set(value + step, true);
            else base.OnMove(eventData);
        }
    }
}
