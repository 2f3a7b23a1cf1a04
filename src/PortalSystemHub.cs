/*
 * Moves the player to TransitionTarget either on entering a child area trigger or when a child
 * button trigger fires, with the mode chosen by TriggerOnEnter at subscription. Both paths use the
 * camera transition: play the exit effect, snap the object to ground below the target, announce
 * PortalEnteredEvent, then play the enter effect.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PortalSystemHub : SystemHub
{
    public Transform TransitionTarget;
    public bool TriggerOnEnter;
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        if (TriggerOnEnter == true) //Trigger on Enter
        {
            SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this);
        }
        else //Trigger on Interact
        {
            SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTrigger, this);
            ForwardEventToChildren<InputInteractEvent>();
            
            ForwardEvent<RegisterInteractableEvent>(this);
            ForwardEvent<InteractInfoQueryEvent>(this);
            ForwardEvent<UnregisterInteractableEvent>(this);
        }
    }

    private void OnObjectEnter(EventContextBase context)
    {
        AreaEventContext areaEventContext = context as AreaEventContext;
        if (areaEventContext.IsEntering == true)
        {
            Transfer(GameControl.Instance.Player.gameObject, true);
        }
    }

    public void OnButtonTrigger(EventContextBase context)
    {        
        Transfer(GameControl.Instance.Player.gameObject, true);
        // Button use also reports a flipped switch; area entry does not.
        Notify<SwitchFlippedEvent>(new EventContextBase(this));
    }

    public void Transfer(GameObject objectToTransfer, bool transitionFX = false)
    {
        if (transitionFX)
        {
            // The coroutine is started by name, so the Transition method must keep that name;
            // without effects, the object jumps straight to the target.
            StartCoroutine("Transition", objectToTransfer);
        }
        else
        {
            objectToTransfer.transform.position = TransitionTarget.transform.position;
        }
    }

    public IEnumerator Transition(GameObject objectToTransfer)
    {
        ProCamera2DTransitionsFX.Instance.TransitionExit();
        yield return new WaitForSeconds(ProCamera2DTransitionsFX.Instance.DurationExit);

        Vector2 transitionTargetPos = TransitionTarget.transform.position;

        // Casts 4 units down on the platform mask; on a hit the object lands on the surface,
        // otherwise it takes the target's own position.
        RaycastHit2D hit = Physics2D.Raycast(TransitionTarget.transform.position, Vector2.down, 4, MasksHolder.Instance.PlatformMask);
        if (hit)
        {
            transitionTargetPos = hit.point;
        }

        objectToTransfer.transform.position = transitionTargetPos;

        Notify<PortalEnteredEvent>(new EventContextBase(this));

        // The enter effect starts 0.6 seconds after the move.
        yield return new WaitForSeconds(0.6f);
        ProCamera2DTransitionsFX.Instance.TransitionEnter();
    }
}
