/*
 * Switches a platform between an on collider and an off collider on a repeating timetable. Start
 * sets the colliders to match the first entry and begins FollowTimetable. FollowTimetable waits
 * StartOffset, then waits each entry's Time and launches SetPlatformState, wrapping back to the
 * first entry after the last. SetPlatformState plays the matching animation and swaps the
 * colliders after ColliderSwitchDelay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class RotatingPlatformSystemHub : SystemHubBase
{
	public override void Start()
	{
		base.Start();
		this.Running = true;
		// TimeTable must hold at least one entry, because the first one is read here.
		if (this.TimeTable[0].On)
		{
			this.OnCollider.gameObject.SetActive(true);
			this.OffCollider.gameObject.SetActive(false);
		}
		else
		{
			this.OnCollider.gameObject.SetActive(false);
			this.OffCollider.gameObject.SetActive(true);
		}
		base.StartCoroutine(this.FollowTimetable());
	}
	public IEnumerator FollowTimetable()
	{
		yield return Timeline.WaitForSeconds(this.StartOffset);
		while (this.Running)
		{
			if (this.CurrentEntry >= this.TimeTable.Count)
			{
				this.CurrentEntry = 0;
			}
			yield return Timeline.WaitForSeconds(this.TimeTable[this.CurrentEntry].Time);
			// This runs as its own coroutine, so the collider delay does not postpone the wait for
			// the next entry.
			base.StartCoroutine(this.SetPlatformState(this.TimeTable[this.CurrentEntry].On));
			this.CurrentEntry++;
		}
		yield break;
	}
	public IEnumerator SetPlatformState(bool on)
	{
		if (on)
		{
			if (this.AnimationObject != null)
			{
				this.AnimationObject.AnimationState.SetAnimation(0, this.OnAnimationName, false);
			}
			// The new collider is activated before the old one is deactivated.
			yield return Timeline.WaitForSeconds(this.ColliderSwitchDelay);
			this.OnCollider.gameObject.SetActive(true);
			this.OffCollider.gameObject.SetActive(false);
		}
		else
		{
			if (this.AnimationObject != null)
			{
				this.AnimationObject.AnimationState.SetAnimation(0, this.OffAnimationName, false);
			}
			yield return Timeline.WaitForSeconds(this.ColliderSwitchDelay);
			this.OffCollider.gameObject.SetActive(true);
			this.OnCollider.gameObject.SetActive(false);
		}
		yield break;
	}
	public List<RotatingPlatformSystemHub.TimeEntry> TimeTable;
	public Collider2D OnCollider;
	public Collider2D OffCollider;
	public SkeletonAnimation AnimationObject;
	public string OnAnimationName;
	public string OffAnimationName;
	public float StartOffset;
	public float ColliderSwitchDelay = 0.2f;
	private int CurrentEntry;
	private bool Running;
	[Serializable]
	public class TimeEntry
	{
		public float Time;
		public bool On;
	}
}
