/*
 * Raises the shared ActionSkillEvent through the given behaviour, with an ActionSkillEventContext
 * carrying ActionType.Skill2 so handlers can tell which skill slot was chosen.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnSkill2SelectItemCallback : IOnSelectItemCallback
        {
            public OnSkill2SelectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionSkillEvent>(new ActionSkillEventContext(myBehaviour, TurnBasedControlComponent.ActionType.Skill2));
            }
        }
    }
}
