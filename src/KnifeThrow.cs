/*
 * Throws a knife prefab along the aimed direction. TargetingLine previews how far the knife can
 * travel. Each activation overload spawns the knife rotated to the aim, sets up its hit effects,
 * launches it with ThrowForce and registers it with the control, which is then told to stop
 * aiming. The secondary-control overload throws a zero-damage knife that stuns. The primary
 * overload uses melee damage, adds poison from the passive skill if there is one, and stuns only
 * at level two.
 */
using UnityEngine;
using System.Collections.Generic;
[CreateAssetMenu(fileName = "KnifeThrow", menuName = "Skills/Knife Throw")]
public class KnifeThrow : SkillBase
{
    [Header("Knife specific properties")]
    public GameObject KnifePrefab;
    public float ThrowForce;
    public override bool ManualDeactivation => true;

    /// <summary>
    /// Queen actors report zero, and every other player actor reports its melee damage.
    /// </summary>
    public override int GetDamage(PlayerActor act)
    {
        if (act is QueenActor)
        {
            return 0;
        }
        return act.GetMeleeDamage();
    }

    public override Vector3[] TargetingLine(Vector2 startPos, Vector2 direction, float rotationAngle, Actor act)
    {
        // Returns two points in a frame where the aim lies along the x axis. The first is the
        // origin and the second is the reach of the knife, which defaults to TargetingLineLength
        // when nothing blocks.
        Vector3[] points = new Vector3[2];
        points[0] = Vector2.zero;
        RaycastHit2D[] hits = Physics2D.LinecastAll(startPos, (Vector2)startPos + direction.normalized * TargetingLineLength, (int)MasksHolder.Instance.HitBoxes | (int)MasksHolder.Instance.CharactersMask | (int)MasksHolder.Instance.ArenaTargetingLineMask);
        int layerHitPenetrable = LayerMask.NameToLayer("HitBoxPenetrable");
        points[1] = Vector2.right * TargetingLineLength;
        for (int i = 0; i < hits.Length; i++)
        {
            if (act.ActiveCover != null && act.ActiveCover.Collider == hits[i].collider)
            {
                continue;
            }
            // A character collider can stop the line only when it is tagged BodyHead and belongs
            // to another hub whose Actor has a different affiliation.
            if (MasksHolder.Instance.BelongsToLayerMask(hits[i].collider.gameObject, MasksHolder.Instance.CharactersMask))
            {
                if (string.Compare(hits[i].collider.tag, "BodyHead", true) != 0)
                {
                    continue;
                }                
                MyBehaviour myComponent = hits[i].collider.GetComponent<MyBehaviour>();
                if (myComponent != null && myComponent.ParentSystemHub == act.ParentSystemHub)
                {                    
                    continue;
                }
                if (myComponent == null)
                {
                    continue;
                }
                Actor component = myComponent.ParentSystemHub.GetComponent<Actor>();
                if (component && act.Affiliation == component.Affiliation)
                {                    
                    continue;
                }
            }
            ColliderPenetrableByAmmo penetrableByAmmo = hits[i].collider.GetComponent<ColliderPenetrableByAmmo>();
            // The line stops at the first remaining hit that the thrower's faction cannot pass, or
            // at any hit on the HitBoxPenetrable layer, and that hit's distance becomes the
            // endpoint.
            if (penetrableByAmmo == null || !penetrableByAmmo.CanPenetrate(act.Affiliation) || hits[i].collider.gameObject.layer == layerHitPenetrable)
            {
                points[1] = Vector2.right * hits[i].distance;
                break;
            }
        }
        return points;
    }
    public override void OnActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {
        base.OnActivation(pos, direction, control);
        // Acos gives an unsigned angle from 0 to 180, and the sign of y restores the lower half.
        // (-1, 1) gives 180 - 45 = 135, (-1, -1) gives 180 + 45 = 225, which equals -135, and (1,
        // -1) gives -45.
        float forwardDegrees = Mathf.Acos(direction.normalized.x) * Mathf.Rad2Deg;
        float sign = direction.y > 0f ? 1 : -1;
        Quaternion rotation = Quaternion.Euler(0f, 0f, direction.x > 0f ? sign * forwardDegrees : 180 - (180 - forwardDegrees) * sign);
        GameObject go = Instantiate(KnifePrefab, pos, rotation);
        ThrowableKnife component = go.GetComponent<ThrowableKnife>();
        component.Stun = 1;
        // This overload throws with zero damage and a fixed stun of 1.
        component.ThrowKnife(0, go.transform.right * ThrowForce, Actor.Factions.Player);
        Actor act = control.GetActor();
        if (act != null) // trigger colliders from causing hits on itself
        {
            component.IgnoreColliders.AddRange(act.GetShotColliderIgnore());
            component.PredictTarget(act.BattleArena);
        }
        go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        control.AddCameraTargets(new Transform[] { component.transform });
        // The control gets the knife as a camera target and as an object to track before aiming is
        // cancelled.
        control.ObjectExists(component);
        control.CancelAiming();
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        float forwardDegrees = Mathf.Acos(direction.normalized.x) * Mathf.Rad2Deg;
        float sign = direction.y > 0f ? 1 : -1;
        Quaternion rotation = Quaternion.Euler(0f, 0f, direction.x > 0f ? sign * forwardDegrees : 180 - (180 - forwardDegrees) * sign);
        GameObject go = Instantiate(KnifePrefab, pos, rotation);
        ThrowableKnife component = go.GetComponent<ThrowableKnife>();
        component.ammoType = Ammo.DamageType.SkillMelee;
        PassiveSkill passive = control.GetPassiveSkill();
        // Without a passive skill the poison values keep their defaults. Otherwise they come from
        // the passive's modifiers for its current level, which return 0 when no entry matches.
        if (passive != null)
        {
            component.PoisonDamage = passive.GetValI("poison_damage");
            component.PoisonDuration = passive.GetValI("poison_duration");
        }
        if (CurrentLevel==SkillLevel.LevelTwo)
        {
            component.Stun = 1;
        }
        int damage = control.GetMeleeDamage();
        component.ThrowKnife(damage, go.transform.right * ThrowForce, Actor.Factions.Player);
        Actor act = control.GetActor();
        if (act != null) // trigger colliders from causing hits on itself
        {
            component.IgnoreColliders.AddRange(act.GetShotColliderIgnore());
            component.PredictTarget(act.BattleArena);
        }
        go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        control.AddCameraTargets(new Transform[] { component.transform });
        control.ObjectExists(component);
        control.CancelAiming();
    }
}
