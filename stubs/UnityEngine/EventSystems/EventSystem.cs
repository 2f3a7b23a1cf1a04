// Stand-in for Unity's UnityEngine.EventSystems.EventSystem and UIBehaviour (not Unity): keeps the current selection and sends OnSelect/OnDeselect; each Update it also does the standalone input module's keyboard part (move from arrows/WASD, submit from Return/Space, cancel from Escape, read from StandInInput). Nothing is raycast: pointer events are sent with ExecuteEvents.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_systems = new List<EventSystem>();
        public static EventSystem current
        {
            get => s_systems.Count > 0 ? s_systems[0] : null;
            set { int i = s_systems.IndexOf(value); if (i > 0) { s_systems.RemoveAt(i); s_systems.Insert(0, value); } }
        }

        GameObject m_selected;
        bool m_firstDone;
        int m_changedFrame = -1;

        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject => m_selected;
        public bool sendNavigationEvents { get; set; } = true;
        public bool alreadySelecting { get; private set; }

        protected override void OnEnable() { base.OnEnable(); if (!s_systems.Contains(this)) s_systems.Add(this); }
        protected override void OnDisable() { s_systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            alreadySelecting = true;
            try
            {
                if (selected == m_selected) return;
                var old = m_selected;
                ExecuteEvents.Execute(old, pointer, ExecuteEvents.deselectHandler);
                m_selected = selected;
                m_changedFrame = Time.frameCount;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        static bool Down(params string[] names) { foreach (var n in names) if (StandInInput.GetDown(n)) return true; return false; }

        protected virtual void Update()
        {
            if (current != this) return;
            if (m_selected != null && !m_selected.activeInHierarchy) m_selected = null;
            if (!m_firstDone) { m_firstDone = true; if (m_selected == null && firstSelectedGameObject != null) SetSelectedGameObject(firstSelectedGameObject); }
            // A selection made this frame (by the game's own menu code) is not moved again in the same frame.
            if (!sendNavigationEvents || m_selected == null || m_changedFrame == Time.frameCount) return;
            var data = new BaseEventData(this);
            // Fixed key and button names are read through StandInInput; Unity's
            // StandaloneInputModule reads its configured Submit and Cancel buttons from the Input
            // Manager instead.
            if (Down("Return", "KeypadEnter", "Space", "Submit", "JoystickButton0")) ExecuteEvents.Execute(m_selected, data, ExecuteEvents.submitHandler);
            if (m_selected != null && Down("Escape", "Cancel", "JoystickButton1")) ExecuteEvents.Execute(m_selected, data, ExecuteEvents.cancelHandler);
            MoveDirection dir = MoveDirection.None;
            // A move is sent only on the frame a key goes down; Unity's StandaloneInputModule also
            // repeats the move while the axis is held, after repeatDelay and at
            // inputActionsPerSecond.
            if (Down("UpArrow", "W")) dir = MoveDirection.Up;
            else if (Down("DownArrow", "S")) dir = MoveDirection.Down;
            else if (Down("LeftArrow", "A")) dir = MoveDirection.Left;
            else if (Down("RightArrow", "D")) dir = MoveDirection.Right;
            if (dir != MoveDirection.None && m_selected != null && m_changedFrame != Time.frameCount)
                ExecuteEvents.Execute(m_selected, new AxisEventData(this) { moveDir = dir }, ExecuteEvents.moveHandler);
        }
    }
}
