/*
 * Base settings for pushable or pullable objects: which side the player may grab from, the
 * resulting x offset and sign, sorting orders, a speed scale, and a bottom-corner ground state
 * exposed read-only.
 */
using UnityEngine;

public class PushPullBaseSystemHub : SystemHub
{
    [Header("Push/Pull Setup")]
    public TargetFollower FollowerToUse;
    public bool MovesOnRails = false;
    public BoxCollider2D ObjectCollider;

    protected bool PlayerToTheRight = false;
    public bool PlayerIsToTheRight
    {
        get { return PlayerToTheRight; }
        // Keeps OffsetSign opposite to the player's side: right gives -1 and left gives 1.
        set
        {
            PlayerToTheRight = value;
            if (PlayerToTheRight == true)
            {
                OffsetSign = -1;
            }
            else
            {
                OffsetSign = 1;
            }
        }
    }
    public int SortingOrderWhileIdle = 99;
    public int SortingOrderWhileInteracting = 101;



    //Collision y Gravity;
    public struct CollisionStateStruct
    {
        public bool BottomRight;
        public bool BottomLeft;
        public Vector2 PointBottomRight;
        public Vector2 PointBottomLeft;
        public float DistBottomRight;
        public float DistBottomLeft;
        public bool IsMidAir { get { return !BottomRight && !BottomLeft; } }

        public float LowerDist
        {
            // Ties pick the right corner; for example, left 0.3 and right 0.5 give 0.3 and
            // PointBottomLeft.
            get { return DistBottomLeft < DistBottomRight ? DistBottomLeft : DistBottomRight; }
        }

        public Vector2 LowerDistPoint
        {
            get { return DistBottomLeft < DistBottomRight ? PointBottomLeft : PointBottomRight; }
        }
    }
    protected CollisionStateStruct collisionState;

    //Offset on X axis when interating with the object
    protected int OffsetSign = 1;
    public float OffsetX = 3f;
    public enum Accessibility { Left, Right, Both }
    public Accessibility AccessOrientation = Accessibility.Both;

    /// <summary>
    /// Returns the x offset for the grab spot and records the side. With Both, an object at x 10
    /// and an input of 7 gives -OffsetX (-3 by default) and the left side, and equal x counts as
    /// right. Left or Right ignore x.
    /// </summary>
    public float SolveAccessibility(float x)
    {
        float offsetX = 0;
        switch (AccessOrientation)
        {
            case Accessibility.Both:
                if (transform.position.x > x)
                {
                    offsetX = -OffsetX;
                    PlayerIsToTheRight = false;
                }
                else
                {
                    offsetX = OffsetX;
                    PlayerIsToTheRight = true;
                }
                break;

            case Accessibility.Left:
                offsetX = -OffsetX;
                PlayerIsToTheRight = false;
                break;

            case Accessibility.Right:
                offsetX = OffsetX;
                PlayerIsToTheRight = true;
                break;
        }
        return offsetX;

    }

    //Speed parameters
    [Tooltip("Parameter to scale push/pull speed.")]
    public float SpeedScale = 1;

    public CollisionStateStruct CollisionState
    {
        // Returns the struct by value, so callers get a copy.
        get { return collisionState; }
    }
}
