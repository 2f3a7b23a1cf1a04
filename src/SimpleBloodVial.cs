/*
 * Blood pickup that sends BloodRefill through BloodRecievedEvent on an area event from its child
 * and then destroys its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleBloodVial : SystemHubBase
{
    public int BloodRefill;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEnter, this);
    }

    private void OnPlayerEnter(EventContextBase context)
    {
        Notify<BloodRecievedEvent>(new BloodChangeEventContext(this, BloodRefill));

        Destroy(gameObject);
    }
}
