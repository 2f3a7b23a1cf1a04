/*
 * Turns selection of the bloodsuck item into an ActionBloodsuckEvent, notified through the given
 * behaviour with that behaviour as context source.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnBloodsuckSelectItemCallback : IOnSelectItemCallback
        {
            public OnBloodsuckSelectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionBloodsuckEvent>(new EventContextBase(myBehaviour));
            }
        }
    }
}
