/*
 * Turns selection of the interact item into an ActionInteractEvent, notified through the given
 * behaviour with that behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnInteractObjectItemCallback : IOnSelectItemCallback
        {
            public OnInteractObjectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionInteractEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
