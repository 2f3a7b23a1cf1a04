/*
 * Node contract with indexed variable input knobs; SetInput overloads pass a bool, int, float,
 * Vector2, string or GameObject for knob index ind together with an EnemyActor.
 */
using UnityEngine;

public interface IVariableInput
{

    NodeBase.InputVariableKnob[] VariableInputs { get; }
    Texture2D VarKnobTexture { get; set; }

    void SetInput(int ind, bool inp, EnemyActor act);
    void SetInput(int ind, int inp, EnemyActor act);
    void SetInput(int ind, float inp, EnemyActor act);
    void SetInput(int ind, Vector2 inp, EnemyActor act);
    void SetInput(int ind, string inp, EnemyActor act);
    void SetInput(int ind, GameObject inp, EnemyActor act);
}
