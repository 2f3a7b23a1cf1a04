/*
 * Heal action asset that is always active, writes a log line each time its state is checked, and
 * raises its event through OnHealSelectItemCallback.
 */
using UnityEngine;
using GALDEVIO.UI;

namespace GALDEVIO
{
    [CreateAssetMenu(fileName = "EmptyAction", menuName = "Actions/HealAction")]
    public class HealAction : ActionBase
    {
        public override bool IsActive(MyBehaviour myBehaviour)
        {
            Debug.Log("Heal action is active state - implementation requested when healing will be clear!");
            return true;
        }

        protected override IOnSelectItemCallback getOnSelectItemCallback()
        {
            return new OnHealSelectItemCallback();
        }
    }
}
