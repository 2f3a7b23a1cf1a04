/*
 * Switches a Spine skeleton between idle, run and flight loops to match a FollowClick mover. Each
 * frame it compares the mover's Moving flag and CurrentLink with copies kept from the previous
 * frame. It restarts track 0 only when one of them has changed, so the looping animation is not
 * reset every frame. Start fills any reference left unassigned from this object or its children.
 */
using UnityEngine;
using Spine.Unity;

public class FixAnimations : MonoBehaviour {

    public FollowClick NavScript;
    public SkeletonAnimation Animator;
    [SpineAnimation]
    public string IdleAnimation;
    [SpineAnimation]
    public string RunAnimation;
    [SpineAnimation]
    public string FlightAnimation;

    bool LastMoving = false;
    NavigationMesh2D.WaypointLink LastLink = null;

	void Start () {
        if(NavScript == null)
        {
            NavScript = gameObject.GetComponent<FollowClick>();
        }
        if(Animator == null)
        {
            Animator = gameObject.GetComponentInChildren<SkeletonAnimation>();
        }
	}

	void Update () {
        bool refresh = false;
		if(LastMoving != NavScript.Moving)
        {
            refresh = true;
            LastMoving = NavScript.Moving;
        }
        if(LastLink != NavScript.CurrentLink)
        {
            refresh = true;
            LastLink = NavScript.CurrentLink;
        }
        if(refresh)
        {
            if (LastMoving)
            {
                // Flight is chosen when the link being followed is Aerial, and any other link type
                // plays the run loop.
                if (LastLink.Setting.Type == NavigationMesh2D.LinkType.Aerial)
                {
                    Animator.AnimationState.SetAnimation(0, FlightAnimation, true);
                }
                else
                {
                    Animator.AnimationState.SetAnimation(0, RunAnimation, true);
                }
            }
            else
            {
                Animator.AnimationState.SetAnimation(0, IdleAnimation, true);
            }
        }
	}
}
