/*
 * Node contract with indexed variable output knobs, each read back as a typed value for an index
 * and a given EnemyActor.
 */
using UnityEngine;

public interface IVariableOutput
{

    NodeBase.OutputVariableKnob[] VariableOutputs { get; }
    Texture2D VarKnobTexture { get; set; }

    bool GetBool(int index, EnemyActor actor);
    int GetInt(int index, EnemyActor actor);
    float GetFloat(int index, EnemyActor actor);
    Vector2 GetVector(int index, EnemyActor actor);
    GameObject GetObject(int index, EnemyActor actor);
    string GetString(int index, EnemyActor actor);
}
