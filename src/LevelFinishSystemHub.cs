/*
 * Ends the level whenever an area event reaches it as a child, sending both configured delays and
 * a false flag with the level-end event.
 */
using System;
using UnityEngine;

[Obsolete]
public class LevelFinishSystemHub : SystemHub
{   
    public float FadeToBlackDelay = 3;
    public float EndScreenDelay = 3;
    
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEnters, this);
    }

    private void OnPlayerEnters(EventContextBase context)
    {
        this.Notify<LevelEndsEvent>(new LevelEndsContext(this, FadeToBlackDelay, EndScreenDelay, false));
    }
}
