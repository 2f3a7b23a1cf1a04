/*
 * Node contract giving one input flow knob and a read-write knob texture.
 */
using UnityEngine;

public interface IFlowInput
{
    NodeBase.InputFlowKnob InputFlow { get; }
    Texture2D FlowKnobTexture { get; set; }
}
