/*
 * Carries one Vector2 delta, stored exactly as the constructor receives it.
 */
using UnityEngine;

public class InputDeltaVectorEventContext : EventContextBase {
    public InputDeltaVectorEventContext(MyBehaviour source, Vector2 vec) : base(source) {
        DeltaVector = vec;
    }

    public Vector2 DeltaVector;
}
