/*
 * Defines a stun dart skill asset whose preview line stops at the first hit it cannot pass.
 * TargetingLine filters character hits as the piercing shot does but has no pierce allowance, and
 * OnActivation only defers to the base class.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StunDart", menuName = "Skills/StunDart")]
public class StunDartSkill : SkillBase
{
    public int StunLength = 1;

    public override Vector3[] TargetingLine(Vector2 startPos, Vector2 direction, float rotationAngle, Actor act)
    {
        Vector3[] castCoords = new Vector3[2];
        castCoords[0] = Vector2.zero;
        int colliderMask = MasksHolder.Instance.HitBoxes | MasksHolder.Instance.CharactersMask | MasksHolder.Instance.ArenaTargetingLineMask;
        RaycastHit2D[] cast = Physics2D.LinecastAll(startPos, startPos + direction.normalized * TargetingLineLength,
            colliderMask);
        int penHit = LayerMask.NameToLayer("HitBoxPenetrable");
        // The result is the origin plus a point along +x in the aim's local frame; with no
        // blocking hit the length stays TargetingLineLength.
        castCoords[1] = Vector2.right * TargetingLineLength;
        for (int i = 0; i < cast.Length; ++i)
        {
            if (act.ActiveCover != null && act.ActiveCover.Collider == cast[i].collider)
                continue;
            if (MasksHolder.Instance.BelongsToLayerMask(cast[i].collider.gameObject, MasksHolder.Instance.CharactersMask))
            {
                if (string.Compare(cast[i].collider.tag, "BodyHead", true) != 0)
                    continue;
                MyBehaviour hit = cast[i].collider.GetComponent<MyBehaviour>();
                if (hit != null && hit.ParentSystemHub == act.ParentSystemHub)
                    continue;
                if (hit == null)
                    continue;
                var actor = hit.ParentSystemHub.GetComponent<Actor>();
                if (actor && act.Affiliation == actor.Affiliation)
                    continue;
            }

            ColliderPenetrableByAmmo pen = cast[i].collider.GetComponent<ColliderPenetrableByAmmo>();
            // HitBoxes are in the mask, and any collider on the HitBoxPenetrable layer ends the
            // line even when ColliderPenetrableByAmmo would let the shot through.
            if (pen == null || !pen.CanPenetrate(act.Affiliation) || cast[i].collider.gameObject.layer == penHit)
            {
                castCoords[1] = Vector2.right * cast[i].distance;
                break;
            }
        }

        return castCoords;
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {
        base.OnActivation(pos, direction, control);
    }
}
