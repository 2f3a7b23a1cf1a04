/*
 * Moves a bubble in a straight line from Origin toward Destination at Speed while adding a
 * side-to-side oscillation offset, and pops it once it has passed the end of its path. SetupBubble
 * has to run first: it sets the path, starts the looping idle animation and turns movement on.
 * Each pausable fixed tick advances a base Position and places the transform at that Position plus
 * the current oscillation offset. When the end is reached, the pop animation plays; its "pop"
 * event disables the platform collider and its completion destroys the object.
 */
using System;
using Spine;
using Spine.Unity;
using UnityEngine;

public class MovingBubble : SystemHubBase
{
	public override void PausableFixedUpdate()
	{
		base.PausableFixedUpdate();
		if (this.IsActive)
		{
			Vector2 direction = this.Destination - this.Origin;
			direction.Normalize();
			this.OscParam += Timeline.fixedDeltaTime * this.OscSpeed;
			// The step grows with OscParam, so the offset speeds up as it swings away, and Sign
			// sets which way along Oscilation it moves.
			this.CurrentOscilation += this.Sign * this.Oscilation * this.OscParam * Timeline.fixedDeltaTime;
			// Once the offset would exceed the full amplitude, it is clamped just under it and the
			// direction flips. OscParam is reset so the return swing starts slowly again.
			if (this.CurrentOscilation.magnitude > this.Oscilation.magnitude)
			{
				this.CurrentOscilation = 0.9999f * (this.Oscilation * this.Sign);
				this.Sign = -this.Sign;
				this.OscParam = 0.1f;
			}
			this.Position += (Vector3)(direction * this.Speed * Timeline.fixedDeltaTime);
			base.transform.position = this.Position + (Vector3)this.CurrentOscilation;
			if (this.ReachedTop())
			{
				this.IsActive = false;
				this.Graphics.AnimationState.SetAnimation(0, this.PopAnimation, false);
				// The handlers are attached only once the pop starts, because completions of the
				// looping idle animation would otherwise destroy the bubble early.
				this.Graphics.AnimationState.Event += new Spine.AnimationState.TrackEntryEventDelegate(this.AnimationState_Event);
				this.Graphics.AnimationState.Complete += new Spine.AnimationState.TrackEntryDelegate(this.AnimationState_Complete);
			}
		}
		// This runs even while inactive, recording each stuck object's x offset from the platform.
		this.Sticker.UpdateObjectRelatives();
	}
	private void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
	{
		string text = e.ToString();
		if (string.Compare(text, "pop") == 0)
		{
			this.PlatformCollider.enabled = false;
		}
	}
	private void AnimationState_Complete(TrackEntry trackEntry)
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}
	public void SetupBubble(Vector2 origin, Vector2 dest, float spd, Vector2 oscilation)
	{
		this.Destination = dest;
		this.Speed = spd;
		this.Origin = origin;
		this.Graphics.AnimationState.SetAnimation(0, this.IdleAnimation, true);
		this.Oscilation = oscilation;
		this.Position = this.Origin;
		this.IsActive = true;
		this.OscParam = 0.1f;
	}
	public bool ReachedTop()
	{
		Vector2 path = this.Destination - this.Origin;
		// The oscillation offset is subtracted so that only travel along the path counts. For
		// example, with a path 4 units long and 5 units travelled, progress is 1.25 and the bubble
		// pops.
		float progress = ((Vector2)base.transform.position - this.CurrentOscilation - this.Origin).magnitude / path.magnitude;
		return progress > 1f;
	}
	public Vector2 Destination;
	public Vector2 Origin;
	public bool IsActive;
	public float Speed;
	public float OscSpeed = 2f;
	public Vector2 Oscilation;
	public Vector2 CurrentOscilation;
	public float OscParam;
	public float Sign = 1f;
	public Collider2D PlatformCollider;
	public ObjectPlatformSticking Sticker;
	public Vector3 Position;
	public SkeletonAnimation Graphics;
	public string IdleAnimation;
	public string PopAnimation;
}
