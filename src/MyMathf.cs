/*
 * Numeric and 2D geometry helpers: easing curves, floor-based rounding, a quadratic solver, and
 * line intersection routines for box colliders, edge colliders and circles. The collider routines
 * describe a line as a point plus t times a direction. LineIntersection finds where two lines
 * cross, and GetLineParameter recovers t on a side so that only hits inside that side are kept.
 * Circle tests go through LineCircleIntersection, which builds the quadratic in t and passes it to
 * SolveQuadraticEquation.
 */
using System;
using UnityEngine;

public static class MyMathf
{

    public static float TanhSmoothstep(float t, float steepness = 3.0f)
    {
        // The input is mapped so that t = 0.5 sits at the center. With the default steepness, 0.5
        // gives 0.5, 0 gives about 0.0013 and 1 about 0.9987; a larger steepness flattens the
        // curve.
        return 0.5f + 0.5f * (float)Math.Tanh((20 * t - 10) / steepness);
    }

    public static float CosinusShape(float t) 
    {
        // A single cosine bump over one period: 0 at t = 0 and t = 1, peak of 1 at t = 0.5.
        return -0.5f * Mathf.Cos(Mathf.PI * 2 * t) + 0.5f;
    }
    /// <summary>
    /// 6t^5 - 15t^4 + 10t^3 for t in [0, 1]
    /// </summary>
    public static float SmootherStep(float t)
    {
        // Horner form of the polynomial. Example: t = 0.5 gives 0.125 * (0.5 * (3 - 15) + 10) =
        // 0.5.
        return t * t * t * (t * (6 * t - 15) + 10);
    }

    /// <summary>
    /// Rounds towards minus infinity
    /// </summary>
    public static float RoundTo(float numberToRound, int numberOfDecimals = 2)
    {
        var power = Mathf.Pow(10, numberOfDecimals);
        // Example with 2 decimals: 2.347 becomes floor(234.7) / 100 = 2.34, and -2.341 becomes
        // floor(-234.1) / 100 = -2.35.
        return Mathf.Floor(numberToRound * power) / power;
    }

    public enum ResultEnum { NoResult, SingleResult, MultipleResults};

    /// <summary>
    /// Results holds one entry for SingleResult and two for MultipleResults, and stays null for
    /// NoResult.
    /// </summary>
    public class QuadraticResult
    {
        public ResultEnum Type;
        public float[] Results;
    }

    public static QuadraticResult SolveQuadraticEquation(float a, float b, float c)
    {
        QuadraticResult result = new QuadraticResult();
        float discriminant = b*b - 4*a*c;
        // The near-zero test comes first, so a discriminant within Mathf.Approximately of zero
        // counts as a single root.
        if(Mathf.Approximately(discriminant, 0))
        {
            result.Type = ResultEnum.SingleResult;
            result.Results = new float[1];
        }
        else if( discriminant > 0)
        {
            result.Type = ResultEnum.MultipleResults;
            result.Results = new float[2];
        }
        else if( discriminant < 0)
        {
            result.Type = ResultEnum.NoResult;
            return result;
        }

        // Results[0] always takes the + root. Example: a = 1, b = -3, c = 2 gives discriminant 1
        // and roots (3 + 1) / 2 = 2, then (3 - 1) / 2 = 1.
        result.Results[0] = (-b + Mathf.Sqrt(discriminant)) / (2.0f * a);
        if(result.Type == ResultEnum.MultipleResults)
        {
            result.Results[1] = (-b - Mathf.Sqrt(discriminant)) / (2.0f * a);
        }

        return result;
    }

    public static Vector3 MultiplyByComponent(this Vector3 one, Vector3 two)
    {
        return new Vector3(one.x * two.x, one.y * two.y, one.z * two.z);
    }

    /// <summary>
    /// rotAngle is in degrees from the x axis. Returns the first and last points, ordered along
    /// that direction, where the infinite line through point crosses the box's sides. With no
    /// crossing both entries are Vector2.zero; with one crossing both are the same point.
    /// </summary>
    public static Vector2[] BoxLineInterSection(BoxCollider2D box, Vector2 point, float rotAngle)
    {
        var rad = rotAngle * Mathf.Deg2Rad;
        var dir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
        var startPos = point - 5 * dir;
        //possible ends of rays
        var halfSize = box.size / 2.0f;
        // Corners are built in local space from the offset and half size and scaled by lossyScale;
        // below they are rotated and moved into world space.
        Vector3 left1 = new Vector3(box.offset.x - halfSize.x, box.offset.y - halfSize.y).MultiplyByComponent(box.transform.lossyScale);
        Vector3 left2 = new Vector3(box.offset.x - halfSize.x, box.offset.y + halfSize.y).MultiplyByComponent(box.transform.lossyScale);
        Vector3 right2 = new Vector3(box.offset.x + halfSize.x, box.offset.y + halfSize.y).MultiplyByComponent(box.transform.lossyScale);
        Vector3 right1 = new Vector3(box.offset.x + halfSize.x, box.offset.y - halfSize.y).MultiplyByComponent(box.transform.lossyScale);

        //fix with rotation
        left1 = box.transform.rotation * left1 + box.transform.position;
        left2 = box.transform.rotation * left2 + box.transform.position;
        right2 = box.transform.rotation * right2 + box.transform.position;
        right1 = box.transform.rotation * right1 + box.transform.position;

        //Find direction vectors
        Vector3 right1ToRight2 = right1 - right2;
        // Each side is a start corner plus the vector to the other corner of that side, so a side
        // parameter strictly between 0 and 1 lies between its corners.
        Vector3 right2ToLeft2 = left2 - right2;
        Vector3 left1ToLeft2 = left2 - left1;
        Vector3 left1ToRight2 = right1 - left1;

        // Crossings are ranked by their parameter along dir from startPos, which lies 5 units
        // before point, so the order matches travel along dir. A crossing with a parameter outside
        // -1000 to 1000 is never kept.
        var nearest = 1000f;
        var furthest = -1000f;
        //if there are intersections, they should always be two
        Vector2 A = Vector2.zero;
        Vector2 B = Vector2.zero;
        int count = 0;
        //For each quad side, find intersctions with rays

        var intersection = LineIntersection(point, left1, dir, left1ToLeft2);
        // The line is intersected with this side, and the hit is kept only if it falls strictly
        // inside the side; it is then ranked along the line.
        var lineParam = GetLineParameter(left1, left1ToLeft2, intersection);
        if (lineParam > 0 && lineParam < 1)
        {
            // dir has unit length, so this parameter is a distance in world units from startPos.
            lineParam = GetLineParameter(startPos, dir, intersection);
            if (lineParam < nearest)
            {
                nearest = lineParam;
                A = intersection;
            }
            if (lineParam > furthest)
            {
                furthest = lineParam;
                B = intersection;
            }
            count++;
        }

        intersection = LineIntersection(point, left1, dir, left1ToRight2);
        lineParam = GetLineParameter(left1, left1ToRight2, intersection);
        if (lineParam > 0 && lineParam < 1)
        {
            lineParam = GetLineParameter(startPos, dir, intersection);
            if (lineParam < nearest)
            {
                nearest = lineParam;
                A = intersection;
            }
            if (lineParam > furthest)
            {
                furthest = lineParam;
                B = intersection;
            }
            count++;
        }

        intersection = LineIntersection(point, right2, dir, right1ToRight2);
        lineParam = GetLineParameter(right2, right1ToRight2, intersection);
        if (lineParam > 0 && lineParam < 1)
        {
            lineParam = GetLineParameter(startPos, dir, intersection);
            if (lineParam < nearest)
            {
                nearest = lineParam;
                A = intersection;
            }
            if (lineParam > furthest)
            {
                furthest = lineParam;
                B = intersection;
            }
            count++;
        }

        intersection = LineIntersection(point, right2, dir, right2ToLeft2);
        lineParam = GetLineParameter(right2, right2ToLeft2, intersection);
        if (lineParam > 0 && lineParam < 1)
        {
            lineParam = GetLineParameter(startPos, dir, intersection);
            if (lineParam < nearest)
            {
                nearest = lineParam;
                A = intersection;
            }
            if (lineParam > furthest)
            {
                furthest = lineParam;
                B = intersection;
            }
            count++;
        }
        Vector2[] result = { A, B };
        return result;

    }


    /// <summary>
    /// Returns the hit on the first segment, in point order, that the infinite line through point
    /// at rotAngle degrees crosses with a segment parameter in (0, 1]. Returns Vector2.zero when no
    /// segment is crossed. edge.points are used as stored, without the collider's transform.
    /// </summary>
    public static Vector2 EdgeLineInterSection(EdgeCollider2D edge, Vector2 point, float rotAngle)
    {
        var rad = rotAngle * Mathf.Deg2Rad;
        var dir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
        for (int i = 0; i < edge.points.Length - 1; i++)
        {
            var direction = edge.points[i + 1] - edge.points[i];
            var intersection = LineIntersection(point, edge.points[i], dir, direction);
            var lineParam = GetLineParameter(edge.points[i], direction, intersection);
            if (lineParam > 0 && lineParam <= 1)
            {          
                return intersection;
            }
        }
        return Vector2.zero;
    }


    /// <summary>
    /// Solves pA + s * dirA = pB + t * dirB for t and returns the point on line B. Example: pA
    /// (0,0), dirA (1,0), pB (2,-1), dirB (0,1) gives t = 1 / 1 = 1 and the point (2,0).
    /// </summary>
    public static Vector2 LineIntersection(Vector2 pA, Vector2 pB, Vector2 dirA, Vector2 dirB)
    {
        var intersection = ((pA.y * dirA.x) + (pB.x * dirA.y) - (pB.y * dirA.x) - (pA.x * dirA.y)) / ((dirB.y * dirA.x) - (dirB.x * dirA.y));
        return new Vector2(pB.x + intersection * dirB.x, pB.y + intersection * dirB.y);
    }

    public static float GetLineParameter(Vector2 p, Vector2 dir, Vector2 target)
    {
        // Uses the x axis unless dir has no x part, then falls back to y; a zero direction logs
        // and returns 0. Example: p (2,-1), dir (0,2), target (2,0) gives (0 + 1) / 2 = 0.5.
        if (Mathf.Abs(dir.x) > 0)
        {
            return (target.x - p.x) / dir.x;
        }
        else if (Mathf.Abs(dir.y) > 0)
        {
            return (target.y - p.y) / dir.y;
        }
        else
        {
            Debug.Log("NaN detected.");
            return 0;
        }
    }

    public static bool IsBoxInRange(Bounds box, Vector2 center, float radius)
    {
        bool intersect = false;

        // Corners of the box's x/y extent; z is dropped.
        Vector2 p1 = box.min;
        Vector2 p2 = new Vector2(box.max.x, box.min.y);
        Vector2 p3 = box.max;
        Vector2 p4 = new Vector2(box.min.x, box.max.y);
        // Any corner strictly inside the circle decides at once. Otherwise each side is tested as
        // a segment, stopping at the first hit.
        if(Vector2.Distance(p1, center) < radius || Vector2.Distance(p2, center) < radius || Vector2.Distance(p3, center) < radius || Vector2.Distance(p4, center) < radius)
        {
            return true;
        }
        Vector2 dir = p2 - p1;
        intersect |= IsLineInRange(p1, dir, center, radius);
        if(intersect) return true;
        dir = p3 - p2;
        intersect |= IsLineInRange(p2, dir, center, radius);
        if (intersect) return true;
        dir = p4 - p3;
        intersect |= IsLineInRange(p3, dir, center, radius);
        if (intersect) return true;
        dir = p1 - p4;
        intersect |= IsLineInRange(p4, dir, center, radius);

        return intersect;
    }

    public static bool IsBoxInRange(BoxCollider2D box, Vector2 center, float radius)
    {
        return IsBoxInRange(box.bounds, center, radius);
    }

    public static bool IsLineInRange(Vector2 pos, Vector2 dir, Vector2 center, float radius)
    {
        // The segment runs from pos to pos + dir, so only roots in [0, 1] count as touching.
        var result = LineCircleIntersection(pos, dir, center, radius);
        bool intersect = false;
        switch (result.Type)
        {
            case ResultEnum.NoResult:
                return false;
            case ResultEnum.SingleResult:
                return result.Results[0] >= 0 && result.Results[0] <= 1;
            case ResultEnum.MultipleResults:
                for(int i = 0; i < result.Results.Length;i++)
                {
                    intersect |= result.Results[i] >= 0 && result.Results[i] <= 1;
                }
                return intersect;
        }
        return intersect;
    }

    public static QuadraticResult LineCircleIntersection(Vector2 pos, Vector2 dir, Vector2 center, float radius)
    {
        // Expands |pos + t * dir - center|^2 = radius^2 into a t^2 + b t + c = 0. Example: pos
        // (-2,0), dir (4,0), center (0,0), radius 1 gives a = 16, b = -16, c = 3, with roots 0.75
        // and 0.25 at the points (1,0) and (-1,0).
        float a = dir.x * dir.x + dir.y * dir.y; 
        float b = 2 * pos.x * dir.x - 2 * center.x * dir.x + 2 * pos.y * dir.y - 2 * center.y * dir.y; 
        float c = -(radius*radius) + pos.x * pos.x - 2 * pos.x * center.x + center.x * center.x + pos.y * pos.y - 2 * pos.y * center.y + center.y * center.y;

        return SolveQuadraticEquation(a, b, c);
    }
}
