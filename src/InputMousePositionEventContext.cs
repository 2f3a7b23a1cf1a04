/*
 * Carries a Vector2 mouse position exactly as the constructor receives it.
 */
using UnityEngine;

public class InputMousePositionEventContext : EventContextBase {
    public InputMousePositionEventContext(MyBehaviour source, Vector2 mousePos) : base(source) {
        MousePosition = mousePos;
    }

    public Vector2 MousePosition;
}
