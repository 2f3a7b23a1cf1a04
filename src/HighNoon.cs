/*
 * Queues several aimed shots and fires them one at a time. Each activation has the control fill a
 * new AimingRecord, and CreateIcon casts along the aim to place a cross marker; a record is kept
 * only when a marker was placed. Once TargetCount records exist, Finished is set, the targeting
 * line fades and OnContinueSkill fires the first shot. Each later OnContinueSkill takes the oldest
 * record, removes its marker and shoots. Finished drops back to false when the queue empties, and
 * while it is true, deselecting the skill keeps the queued records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName ="High Noon", menuName = "Skills/High Noon")]
public class HighNoon : SkillBase
{
    [Serializable]
    public class AimingRecord
    {
        public float PathParameter;
        public float Angle;
        public bool FacingRight;
        public Vector2 OriginPoint;
        public Vector2 Direction;
        public Vector2 HandPos;
        public Transform CrossObject;
        /// <summary>
        /// Destroys the marker object but leaves the reference set, so callers also remove the
        /// record from the list.
        /// </summary>
        public void Clear()
        {
            if (CrossObject!=null)
            {
                Destroy(CrossObject.gameObject);
            }
        }
    }
    public Transform CrossSpritePrefab;
    public List<AimingRecord> AimingRecords;
    public int TargetCount;
    /// <summary>
    /// True from the moment the queue fills until the last queued shot has fired.
    /// </summary>
    private bool Finished;

    public override bool SkillFinished => Finished;

    /// <summary>
    /// Cancelling is offered only before any aim has been recorded, and ContinuedActivation stays
    /// true while shots remain queued.
    /// </summary>
    public override bool CanCancelSkill => AimingRecords.Count==0;

    public override bool ContinuedActivation => AimingRecords.Count>0;

    public override bool ManualDeactivation => true;

    public override int GetDamage(PlayerActor act)
    {
        return act.GetGunDamage();
    }

    public override void OnSkillSelect()
    {
        // Called when the skill is selected and applied to players battle state
        base.OnSkillSelect();
        Finished = false;
        ClearData();
    }
    public override void OnSkillDeselect()
    {
        // Called when the skill is deselected
        base.OnSkillDeselect();
        if (!Finished)
        {
            ClearData();
        }
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        // Example with TargetCount 3: activations one to three each add a record if a marker was
        // placed, and on the third the count reaches 3 and firing begins. A failed CreateIcon adds
        // nothing, so one more activation is needed.
        if (AimingRecords.Count<TargetCount)
        {
            AimingRecord record = new AimingRecord();
            control.GetAimingInfo(record);
            if (CreateIcon(record,control.GetActor()))
            {
                AimingRecords.Add(record);
            }
        }        
        if (AimingRecords.Count>=TargetCount)
        {
            Finished = true;
            control.FadeTargetingLine();
            OnContinueSkill(control);
        }
    }
    public override void OnContinueSkill(SkillControl control)
    {
        base.OnContinueSkill(control);
        // Oldest record first: a queue of three fires in aim order over three calls, and Finished
        // resets when the third call leaves the list empty.
        AimingRecord rec = AimingRecords[0];
        AimingRecords.RemoveAt(0);
        rec.Clear();
        control.ShootOnPathParameter(rec.PathParameter, rec.Angle, rec.FacingRight, rec.HandPos);
        if (AimingRecords.Count==0)
        {
            Finished = false;
        }
    }
    public override void CancelTarget()
    {
        base.CancelTarget();
        // Removes the newest aim, so repeated cancels undo aims in reverse order.
        AimingRecord rec = AimingRecords[AimingRecords.Count - 1];
        rec.Clear();
        AimingRecords.RemoveAt(AimingRecords.Count - 1);
    }

    public bool CreateIcon(AimingRecord record, Actor act)
    {
        // Casts 150 units from OriginPoint along the aim against the targeting-line and character
        // layers.
        RaycastHit2D[] hits = Physics2D.LinecastAll(record.OriginPoint, (Vector2)record.OriginPoint+record.Direction.normalized*150f, (int)MasksHolder.Instance.GetTargetingLineMask(true) | (int)MasksHolder.Instance.CharactersMask);
        for (int i = 0; i < hits.Length; i++)
        {
            if (act.ActiveCover != null && act.ActiveCover.Collider == hits[i].collider)
            {
                continue;
            }
            // A character collider counts only when it is tagged BodyHead (case-insensitive) and
            // belongs to another hub whose Actor has a different affiliation.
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
            // The first remaining hit, in the returned order, that Player ammo cannot pass gets
            // the cross marker. If no hit qualifies, false is returned and the record is dropped.
            if (penetrableByAmmo == null || !penetrableByAmmo.CanPenetrate(Actor.Factions.Player))
            {
                Vector2 point = hits[i].point;
                Transform objI = Instantiate(CrossSpritePrefab, point, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
                record.CrossObject = objI;
                return true;
            }
        }
        return false;
    }
    public void ClearData()
    {
        for (int i = 0; i < AimingRecords.Count; i++)
        {
            AimingRecords[i].Clear();
        }
        AimingRecords.Clear();
    }
}
