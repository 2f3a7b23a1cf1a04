/*
 * Empty EventBase subclass; SkillLearnTrigger subscribes to it by type.
 */
using UnityEngine;

public class ObjectEntersOrExitsAreaEvent : EventBase
{
}
