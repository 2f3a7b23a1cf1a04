/*
 * When an ObjectEntersOrExitsAreaEvent reaches it as a child subscriber, assigns each listed skill
 * its configured level, one time only.
 */
using UnityEngine;

public class SkillLearnTrigger : SystemHubBase
{
	/// <summary>
	/// Pairs a skill with the level to assign to it.
	/// </summary>
	[System.Serializable]
	public class SkillLevel
	{
		public SkillBase Skill;
		public SkillBase.SkillLevel Level;
	}
	public bool Taken = false;
	public SkillLevel[] SkillsToLearn;

	protected override void SubscribeForEvents ()
	{
		base.SubscribeForEvents ();
		// The base subscriptions are made first, then the area handler is added.
		SubscribeAsChild<ObjectEntersOrExitsAreaEvent> (OnAreaEnter, this);
	}

	private void OnAreaEnter( EventContextBase context ) {
		// Taken is checked, so the levels are applied only once.
		if( Taken ) {
			return;
		}
		Taken = true;
		for( int i = 0; i < SkillsToLearn.Length; i++ ) {
			// Levels are assigned directly, so a lower configured level replaces a higher current
			// one.
			SkillsToLearn [i].Skill.CurrentLevel = SkillsToLearn [i].Level;
		}
	}
}
