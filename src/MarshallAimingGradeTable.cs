/*
 * Aiming grade table that switches between the base table and a separate FlyingGradePoints list,
 * depending on the owning actor's BattleStage. Angle requests map a grade to its listed angle.
 * Grade requests snap an angle to the nearest listed point. CalculateGrades refreshes the base
 * table, then the flying list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MarshallAimingGradeTable : AimingGradeTable
{
    /// <summary>
    /// Holds the last value produced by the Actor getter.
    /// </summary>
    private MarshallActor ActorCached;

    public MarshallActor Actor
    {
        get
        {
            // The getter does no cache check. Each read sends a fresh request and overwrites
            // ActorCached. If the responder's actor is not a MarshallActor, the cast yields null.
            RequestActorEventContext request = new RequestActorEventContext(this);
            Notify<RequestActorEvent>(request, false);
            ActorCached = request.Act as MarshallActor;
            return ActorCached;
        }
    }

    protected override void OnAngleRequest(EventContextBase context)
    {
        if (Actor.BattleStage == 0)
        {
            base.OnAngleRequest(context);
        }
        else
        {
            EnemyEnterGradedStateContext actContext = context as EnemyEnterGradedStateContext;
            // This is a linear scan that stops at the first point whose Grade matches. If none
            // matches, AimingAngle keeps its incoming value.
            for (int i = 0; i < FlyingGradePoints.Count; i++)
            {
                if (FlyingGradePoints[i].Grade == actContext.Grade)
                {
                    actContext.AimingAngle = FlyingGradePoints[i].Angle;
                    break;
                }
            }
        }
    }

    protected override void OnGradeRequest(EventContextBase context)
    {
        if (Actor.BattleStage == 0)
        {
            base.OnGradeRequest(context);
        }
        else
        {
            EnemyEnterGradedStateContext actContext = context as EnemyEnterGradedStateContext;
            int lastGrade = 0;
            // 1000 is larger than any real difference, so the first point always wins at first.
            // Ties keep the earlier point. Example: with points (1, 10°) and (2, 30°), a request
            // of 25° gives differences of 15 and 5, so the result is grade 2 at 30°. An empty list
            // leaves the angle as it is and sets grade 0.
            float lastAngle = 1000f;
            float anAngle = actContext.AimingAngle;
            for (int i = 0; i < FlyingGradePoints.Count; i++)
            {
                float dif = Mathf.Abs(FlyingGradePoints[i].Angle - actContext.AimingAngle);
                if (dif < lastAngle)
                {
                    lastGrade = FlyingGradePoints[i].Grade;
                    anAngle = FlyingGradePoints[i].Angle;
                    lastAngle = dif;
                }
            }
            actContext.AimingAngle = anAngle;
            actContext.Grade = lastGrade;
        }
    }

    public override void CalculateGrades()
    {
        base.CalculateGrades();
        // Flying points recompute their own angles after the base table has done the same.
        for (int i = 0; i < FlyingGradePoints.Count; i++)
        {
            FlyingGradePoints[i].SetAngle();
        }
    }

    public List<AimingGradePoint> FlyingGradePoints = new List<AimingGradePoint>();
    public bool GroundTableFoldout;
    public bool FlyingTableFoldout;
}
