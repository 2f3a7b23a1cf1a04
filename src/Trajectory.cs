/*
 * Draws a predicted ballistic arc with a LineRenderer. While DrawOnUpdate is set, each fixed
 * update aims along TargetingTransform's right axis and scales that direction per axis by
 * ForceAmount. It then samples positions under gravity every 0.05 seconds until
 * MaxTrajectoryPoints is reached or a segment hits a layer in LayersEndingTrajectory. The sampled
 * points stay in PointsPositions, and LastPoint returns the final one.
 */
using Component = UnityEngine.Component;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class Trajectory : MyBehaviour
{
    public string SortingLayerName;
    public int SortingOrder;
    public LayerMask LayersEndingTrajectory;

    public Transform TargetingTransform;
    public Vector3 StartPosition;

    public int MaxTrajectoryPoints = 40;
    public float LineWidth = 1.0f;
    public Vector2 ForceAmount = new Vector2(1, 1);
    public bool DrawOnUpdate = true;

    private LineRenderer TrajectoryLine;

    List<Vector3> PointsPositions = new List<Vector3>();

    private Vector2 useVelocity = new Vector2(1.0f, 1.0f);
    public Vector3 LastPoint { get { return PointsPositions[PointsPositions.Count - 1]; } }

    public override void Start()
    {
        base.Start();
        // Applies the sorting settings so the line is drawn on the chosen layer and order.
        GetComponent<Renderer>().sortingLayerName = SortingLayerName;
        GetComponent<Renderer>().sortingOrder = SortingOrder;
        TrajectoryLine = gameObject.GetComponent<LineRenderer>();
    }
    public override void PausableFixedUpdate()
    {
        base.PausableFixedUpdate();
        if (DrawOnUpdate)
        {
            // Rotating Vector2.right gives a unit direction; a 90-degree rotation yields (0, 1).
            useVelocity = TargetingTransform.rotation * Vector2.right;
            // Scales each axis separately, so ForceAmount (10, 5) turns (0.6, 0.8) into (6, 4).
            useVelocity = new Vector2(useVelocity.x * ForceAmount.x, useVelocity.y * ForceAmount.y);
            DrawTrajectory(TargetingTransform.position, useVelocity);
        }
    }
    public void DrawTrajectory(Vector2 startPosition, Vector2 startVelocity)
    {
        TrajectoryLine.startWidth = LineWidth;
        TrajectoryLine.endWidth = LineWidth;

        // Speed and angle are recovered from the velocity so the sampling formula below works in
        // polar form.
        float velocity = Mathf.Sqrt((startVelocity.x * startVelocity.x) + (startVelocity.y * startVelocity.y));
        float angle = Mathf.Rad2Deg * (Mathf.Atan2(startVelocity.y, startVelocity.x));
        float fTime = 0f;

        // Sampling starts one step in, so the start position itself is never a point of the line.
        fTime += 0.05f;

        Vector3 lastPosition = startPosition;
        PointsPositions.Clear();
        // With 40 points at 0.05-second steps, the arc covers at most 2 seconds of flight.
        for (int i = 0; i < MaxTrajectoryPoints; i++)
        {
            float dx = velocity * fTime * Mathf.Cos(angle * Mathf.Deg2Rad);
            // Gravity's magnitude always pulls along negative y, whatever direction
            // Physics2D.gravity points; speed 10 at 0 degrees with gravity 9.81 gives the offset
            // (0.5, -0.012) at t = 0.05.
            float dy = velocity * fTime * Mathf.Sin(angle * Mathf.Deg2Rad) - (Physics2D.gravity.magnitude * fTime * fTime / 2.0f);
            Vector3 pos = new Vector3(startPosition.x + dx, startPosition.y + dy, 0);
            // Each segment is tested from the previous point, the first one from the start, so the
            // line stops at the last point before an obstacle.
            if (Physics2D.Linecast(lastPosition, pos, LayersEndingTrajectory).transform != null)
            {
                break;
            }
            lastPosition = pos;
            PointsPositions.Add(pos);
            fTime += 0.05f;
        }

        // A line needs at least two points; with fewer, only the position count is reduced to one.
        if (PointsPositions.Count > 1)
        {
            TrajectoryLine.positionCount = PointsPositions.Count;
            for (int i = 0; i < PointsPositions.Count; i++)
            {
                TrajectoryLine.SetPosition(i, PointsPositions[i]);
            }
        }
        else
        {
            // The single remaining position keeps whatever value it held before.
            TrajectoryLine.positionCount = 1;
        }
    }
}
