/*
 * Each area entry first asks whether TagCondition is already held. Only if it is not does it pay
 * CashAmount and then add that tag, so the payment is made once per tag.
 */
using UnityEngine;

public class CashRecieveTrigger : SystemHubBase
{
    public int CashAmount;
    public string TagCondition;


    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnEnter, this);
    }

    private void OnEnter(EventContextBase context)
    {
        var eventContext = context as AreaEventContext;
        if (eventContext.IsEntering)
        {
            var tagContext = new TagEventContext(this, TagCondition);
            this.Notify<HasTagRequestEvent>(tagContext);
            // Response is read right after the Notify call, so it holds whatever the handlers set
            // during that call.
            if (!tagContext.Response)
            {
                this.Notify<RecieveCashEvent>(new IntEventContext(this, CashAmount));
                this.Notify<AddTagEvent>(tagContext);
            }
        }
    }
}
