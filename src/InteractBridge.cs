/*
 * Links two interactable ends: after this end has been interacted with MinimalInteractCount times,
 * each further interaction fires ButtonTriggerFiresEvent on OtherEnd as well. With a minimum of 2,
 * the first press does nothing and the second and later ones trigger the other end.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class InteractBridge : MyBehaviour
{
    public InteractBridge OtherEnd;
    public int MinimalInteractCount = 1;

    private int InteractCount;
    private bool Block;

    public override void Start()
    {
        base.Start();
        InteractCount = 0;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ButtonTriggerFiresEvent>(OnInteract);
    }

    private void OnInteract(EventContextBase context)
    {
        if (Block)
            return;

        InteractCount++;

        if (OtherEnd != null && InteractCount >= MinimalInteractCount)
        {
            OtherEnd.TriggerInteract();
        }
    }

    public void TriggerInteract()
    {
        // While this end raises the event, Block makes its own OnInteract ignore it, so linked
        // ends cannot bounce it back and forth.
        Block = true;
        Notify<ButtonTriggerFiresEvent>(new EventContextBase(this));
        Block = false;
    }
}
