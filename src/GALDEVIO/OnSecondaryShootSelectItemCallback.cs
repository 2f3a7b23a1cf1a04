/*
 * Turns selection of the secondary shoot item into an ActionSecondaryShootEvent, notified through
 * the given behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnSecondaryShootSelectItemCallback : IOnSelectItemCallback
        {
            public OnSecondaryShootSelectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionSecondaryShootEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
