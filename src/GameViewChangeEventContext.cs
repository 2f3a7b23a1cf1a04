/*
 * Event context carrying both the new and the previous GUIControl game view mode, so one
 * notification describes the whole transition.
 */
using UnityEngine;


public class GameViewChangeEventContext : EventContextBase
{

    public GUIControl.GameViewMode CurrentGameViewMode;
    public GUIControl.GameViewMode LastGameViewMode;

    public GameViewChangeEventContext(MyBehaviour source, GUIControl.GameViewMode nu, GUIControl.GameViewMode last) : base(source)
    {
        CurrentGameViewMode = nu;
        LastGameViewMode = last;
    }

}
