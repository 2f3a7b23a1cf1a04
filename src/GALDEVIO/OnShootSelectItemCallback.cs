/*
 * Turns selection of the shoot item into an ActionAimEvent, notified through the given behaviour
 * with that behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnShootSelectItemCallback : IOnSelectItemCallback
        {
            public OnShootSelectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionAimEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
