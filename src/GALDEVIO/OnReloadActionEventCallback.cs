/*
 * Turns selection of the reload item into an ActionReloadEvent, notified through the given
 * behaviour with that behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnReloadActionEventCallback : IOnSelectItemCallback
        {
            public OnReloadActionEventCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionReloadEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
