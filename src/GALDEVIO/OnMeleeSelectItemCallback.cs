/*
 * Turns selection of a melee item into an ActionMeleeEvent, notified through the given behaviour
 * with that behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnMeleeSelectItemCallback : IOnSelectItemCallback
        {
            public OnMeleeSelectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionMeleeEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
