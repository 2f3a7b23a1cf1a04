/*
 * Raises the shared ActionSkillEvent through the given behaviour, with an ActionSkillEventContext
 * carrying ActionType.Skill1 so handlers can tell which skill slot was chosen.
 */
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class OnSkill1SelectItemCallback : IOnSelectItemCallback
        {
            public OnSkill1SelectItemCallback()
            {
            }

            public void TriggerOnSelectEvent(MyBehaviour myBehaviour)
            {
                myBehaviour.Notify<ActionSkillEvent>(new ActionSkillEventContext(myBehaviour, TurnBasedControlComponent.ActionType.Skill1));
            }
        }
    }
}
