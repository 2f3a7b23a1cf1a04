/*
 * Node contract giving an array of output flow knobs and a read-write knob texture.
 */
using UnityEngine;

public interface IFlowOutput
{

    NodeBase.OutputFlowKnob[] OutputFlow { get; }
    Texture2D FlowKnobTexture { get; set; }

}
