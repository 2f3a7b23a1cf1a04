/*
 * Maps aiming angles to attack grades for the event system, using points that pair a grade with an
 * angle derived from Target and Hammer positions. An angle request copies the angle of the asked
 * grade into the context. A grade request snaps the context's angle to the nearest point and
 * writes back that point's grade. CalculateGrades must run after Target or Hammer change, since
 * the handlers read only the stored Angle.
 */
using System.Collections.Generic;
using UnityEngine;

public class AimingGradeTable : MyBehaviour
{
    [System.Serializable]
    public class AimingGradePoint
    {
        public int      Grade;
        public Vector2  Target;
        public Vector2  Hammer;
        public float    Angle;

        public void SetAngle()
        {
            Vector2 diff = Target - Hammer;
            // Angle is measured from the horizontal on the side the target lies, so it stays
            // within -90..90; Target (-1,-1) from Hammer (0,0) gives 45 against left, then -45
            // because it lies below.
            Angle = Vector2.Angle(diff, diff.x > 0 ? Vector2.right : Vector2.left);
            if (diff.y < 0)
                Angle = - Angle;
        }

        public void SetTarget()
        {
            // Places Target one unit from Hammer, with Angle converted to radians and measured
            // counterclockwise from the positive x axis.
            float cos = Mathf.Deg2Rad * Angle;
            Vector2 dir = new Vector2(Mathf.Cos(cos), Mathf.Sin(cos));
            Target = Hammer + dir;
        }
    }


    public List<AimingGradePoint> GradePoints = new List<AimingGradePoint>();

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<GradeRequestEvent>(OnGradeRequest);
        Subscribe<AngleGradeRequestEvent>(OnAngleRequest);
    }

    protected virtual void OnAngleRequest(EventContextBase context)
    {
        EnemyEnterGradedStateContext ctx = context as EnemyEnterGradedStateContext;
        // The first point with a matching grade wins; without one the context's angle is left as
        // it was.
        for (int i = 0; i < GradePoints.Count; i ++)
        {
            if (GradePoints[i].Grade == ctx.Grade)
            {
                ctx.AimingAngle = GradePoints[i].Angle;
                break;
            }
        }
    }

    protected virtual void OnGradeRequest(EventContextBase context)
    {
        EnemyEnterGradedStateContext ctx = context as EnemyEnterGradedStateContext;
        int grade = 0;
        float distance = 1000f;
        float calcAngle = ctx.AimingAngle;
        for (int i = 0; i < GradePoints.Count; i ++)
        {
            float test = Mathf.Abs(GradePoints[i].Angle - ctx.AimingAngle);
            // Strict < keeps the first of equally near points; angles 10 (grade 1) and 40 (grade
            // 2) with a request of 30 give grade 2 and snap the angle to 40, while an empty list
            // yields grade 0 and an unchanged angle.
            if (test < distance)
            {
                grade = GradePoints[i].Grade;
                calcAngle = GradePoints[i].Angle;
                distance = test;
            }
        }
        ctx.AimingAngle = calcAngle;
        ctx.Grade = grade;
    }

    public virtual void CalculateGrades()
    {
        for (int i = 0; i < GradePoints.Count; i++)
        {
            GradePoints[i].SetAngle();
        }
    }
}
