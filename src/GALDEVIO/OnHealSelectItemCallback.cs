/*
 * Turns selection of the heal item into an ActionHealEvent, notified through the given behaviour
 * with that behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnHealSelectItemCallback : IOnSelectItemCallback
        {
            public OnHealSelectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionHealEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
