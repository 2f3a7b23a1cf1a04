/*
 * Shakes the camera on Spine animation events. Each event raised by the skeleton's animation state
 * is compared, ignoring case, with every mapping, and each match triggers its preset through the
 * ProCamera2D shake singleton.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections.Generic;
using Spine;

public class CameraShakeOnSpineEvent : MyBehaviour
{
    [System.Serializable]
    public class EventShakeMapping
    {
        public string       Event;
        public string       ShakePresetName;
    }

    public SkeletonAnimation            Skeleton;
    public List<EventShakeMapping>      EventShakes;

    public override void Start()
    {
        base.Start();
        Skeleton.AnimationState.Event += AnimationEvent;
    }

    private void AnimationEvent(TrackEntry trackEntry, Spine.Event e)
    {
        string eventName = e.ToString();
        // Every matching mapping fires, so duplicate entries shake more than once.
        for (int i = 0; i < EventShakes.Count; ++i)
        {
            if(string.Compare(EventShakes[i].Event, eventName, true) == 0)
            {
                Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ShakeUsingPreset(EventShakes[i].ShakePresetName);
            }
        }
    }
}
