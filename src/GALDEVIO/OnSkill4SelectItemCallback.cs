/*
 * Raises the shared ActionSkillEvent through the given behaviour, with an ActionSkillEventContext
 * carrying ActionType.Skill4 so handlers can tell which skill slot was chosen.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnSkill4SelectItemCallback : IOnSelectItemCallback
        {
            public OnSkill4SelectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionSkillEvent>(new ActionSkillEventContext(myBehaviour, TurnBasedControlComponent.ActionType.Skill4));
            }
        }
    }
}
