/*
 * Rolls a stone along its parent's Path waypoints and damages and pushes away objects that enter
 * its area. Move steps once per fixed update, either along a straight direction at Speed or along
 * a segment's curve, and spins the stone by the distance covered. At each waypoint it reports to
 * the parent, may play an impact sound and loads the next segment. After the last segment it
 * reports destruction and destroys itself. StartMoving begins from the first waypoint.
 */
using System;
using System.Collections;
using UnityEngine;

public class RollingStoneObject : SystemHubBase
{
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(new EventManager.Subscriber(this.OnAreaEnter), this, false);
	}
	private void OnAreaEnter(EventContextBase context)
	{
		AreaEventContext areaEventContext = context as AreaEventContext;
		Health componentInChildren = areaEventContext.ObjectCollider.GetComponent<Health>();
		ForceSolver forceSolver = areaEventContext.ObjectCollider.GetComponent<ForceSolver>();
		if (componentInChildren != null)
		{
			Health health = componentInChildren;
			int damage = this.Damage;
			Vector2 attackPoint = base.transform.position;
			health.Damage(damage, attackPoint, Ammo.DamageType.MeleeWeapon, false);
		}
		if (forceSolver)
		{
			Vector2 vector = base.transform.position - areaEventContext.ObjectCollider.transform.position;
			// vector.x is 0 or more when the stone is at or to the right of the object, so the
			// object is pushed left; otherwise it is pushed right.
			vector = ((vector.x >= 0f) ? Vector2.left : Vector2.right);
			vector *= this.PushForceSize;
			forceSolver.AddAcceleration(vector / Timeline.fixedDeltaTime, ForceSolver.ForceTypes.Continuous, 0f, false);
		}
		// After one hit, the stone's own collider is disabled.
		this.Collider.enabled = false;
	}
	public void StartMoving()
	{
		this.PathPoint = 0;
		base.StartCoroutine(this.Move());
	}
	public IEnumerator Move()
	{
		Vector2 direction = this.Parent.Path[this.PathPoint].Direction.normalized;
		bool curve = this.Parent.Path[this.PathPoint].Curved;
		// For a curved segment this value is a duration, Distance divided by Speed, which turns
		// elapsed time into the curve parameter. For example, Distance 6 and Speed 3 make time /
		// speed reach 1 after 2 seconds. For a straight segment it is Speed itself.
		float speed = (!curve) ? this.Speed : (this.Parent.Path[this.PathPoint].Distance / this.Speed);
		float time = 0f;
		while (this.PathPoint < this.Parent.Path.Count - 1)
		{
			yield return new WaitForFixedUpdate();
			time += Timeline.fixedDeltaTime;
			if (curve)
			{
				Vector2 curvePoint = this.Parent.Path[this.PathPoint].GetCurvePoint(time / speed);
				// The stone's centre is placed one radius above the curve point.
				Vector2 vector = curvePoint + Vector2.up * this.Collider.radius;
				float rollDistance = (vector - (Vector2)base.transform.position).magnitude * Mathf.Sign(direction.x);
				base.transform.position = vector;
				float angle = base.transform.localRotation.eulerAngles.z;
				// The angle drops by the distance times 57.29578, the degrees in one radian, so
				// moving right turns the stone clockwise.
				angle -= rollDistance * 57.29578f;
				base.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
			}
			else
			{
				float rollDistance = (direction.normalized * Timeline.fixedDeltaTime * speed).magnitude * Mathf.Sign(direction.x);
				base.transform.position = (Vector2)base.transform.position + direction.normalized * Timeline.fixedDeltaTime * speed;
				float angle = base.transform.localRotation.eulerAngles.z;
				angle -= rollDistance * 57.29578f;
				base.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
			}
			// A waypoint counts as reached once the stone passes the next point's x in its
			// direction of travel, or comes within 1.5 radii of it; until then the loop continues.
			if ((direction.x <= 0f || base.transform.position.x <= this.Parent.Path[this.PathPoint].Next.Position.x) && (direction.x >= 0f || base.transform.position.x >= this.Parent.Path[this.PathPoint].Next.Position.x))
			{
				if (!(((Vector2)base.transform.position - this.Parent.Path[this.PathPoint].Next.Position).magnitude < 1.5f * this.Collider.radius))
				{
					continue;
				}
			}
			this.Parent.ProcessMessages(RollingStonesSystemHub.MessageOcasion.StoneReachWaypoint, this.PathPoint);
			if (this.Parent.Path[this.PathPoint].Impact)
			{
				this.ImpactSounds.PlaySound(this.SoundSource);
			}
			this.PathPoint++;
			direction = this.Parent.Path[this.PathPoint].Direction;
			curve = this.Parent.Path[this.PathPoint].Curved;
			speed = ((!curve) ? this.Speed : (this.Parent.Path[this.PathPoint].Distance / this.Speed));
			time = 0f;
		}
		// The index reported here is Path.Count - 1.
		this.Parent.ProcessMessages(RollingStonesSystemHub.MessageOcasion.StoneDestruction, this.PathPoint);
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}
	public float Speed;
	public RollingStonesSystemHub Parent;
	public int Damage;
	public float PushForceSize;
	public CircleCollider2D Collider;
	public SoundMasterControl.AudioClipSet ImpactSounds;
	public AudioSource SoundSource;
	private int PathPoint;
}
