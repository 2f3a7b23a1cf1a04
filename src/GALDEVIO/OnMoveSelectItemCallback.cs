/*
 * Turns selection of a move item into an ActionMoveEvent, notified through the given behaviour
 * with that behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnMoveSelectItemCallback : IOnSelectItemCallback
        {
            public OnMoveSelectItemCallback()
            {
            }
            
            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionMoveEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
