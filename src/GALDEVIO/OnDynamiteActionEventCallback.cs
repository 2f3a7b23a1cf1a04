/*
 * Turns selection of the dynamite item into an ActionDynamiteEvent, notified through the given
 * behaviour with that behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnDynamiteActionEventCallback : IOnSelectItemCallback
        {    
            public OnDynamiteActionEventCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionDynamiteEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
