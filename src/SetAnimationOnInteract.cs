/*
 * Plays AnimationName on track 0 of Skeleton when ButtonTriggerFiresEvent arrives, looping if
 * LoopAnimation is set.
 */
using UnityEngine;
using System;
using Spine.Unity;

public class SetAnimationOnInteract : MyBehaviour {

	public SkeletonAnimation Skeleton;
	public string AnimationName;
	public bool CanTriggerMultipleTimes=false;
	public bool LoopAnimation = false;


	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		this.Subscribe<ButtonTriggerFiresEvent>(OnButtonFireTrigger);
	}

		void OnButtonFireTrigger(EventContextBase context)
		{

			Skeleton.AnimationState.SetAnimation(0,AnimationName,LoopAnimation);

		// Without CanTriggerMultipleTimes the handler removes itself after the first fire, so
		// later button presses do nothing.
		if (!CanTriggerMultipleTimes)
				this.Unsubscribe<ButtonTriggerFiresEvent>(OnButtonFireTrigger);
	}
}
