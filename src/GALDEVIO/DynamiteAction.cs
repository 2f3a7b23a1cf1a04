/*
 * Dynamite action asset that is active only while an ammo query answered by the behaviour's
 * listeners reports at least one dynamite.
 */
using UnityEngine;
using GALDEVIO.UI;

namespace GALDEVIO
{
    [CreateAssetMenu(fileName = "EmptyAction", menuName = "Actions/DynamiteAction")]
    public class DynamiteAction : ActionBase
    {
        public override bool IsActive(MyBehaviour myBehaviour)
        {
            AmmoInfoEventContext ammoRequestEvent = new AmmoInfoEventContext(myBehaviour);
            myBehaviour.Notify<RequestAmmoInfoEvent>(ammoRequestEvent);
            // A count of 0 or below disables the action.
            return ammoRequestEvent.DynamiteCount > 0;
        }

        protected override IOnSelectItemCallback getOnSelectItemCallback()
        {
            return new OnDynamiteActionEventCallback();
        }
    }
}
