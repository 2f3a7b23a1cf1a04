/*
 * Makes a clickable node for one waypoint whose collider is turned on when a move action starts
 * and off when the action changes to anything but Move. A click on a waypoint other than the
 * selected grid point sets it as the grid target. A click on the waypoint that is already selected
 * raises a movement confirmation event instead.
 */
using UnityEngine;
using System.Collections;

public class MovementNodeControl : MyBehaviour 
{
    public NavigationMesh2D.Waypoint Waypoint;
    public BattleSystemHub Parent;
    public CircleCollider2D Collider;
    bool BlockClick;

    /// <summary>
    /// Start is empty, so the event subscriptions exist only after the owner calls this method.
    /// </summary>
    public void InitControl()
    {
        SubscribeForEvents();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ActionMoveEvent>(OnMoveStart, false);
        Subscribe<ActionChangedEvent>(OnActionChange, false);
    }

    private void OnActionChange(EventContextBase context)
    {
        var ctx = context as ActionChangedEventContext;
        if (ctx.NewAction != TurnBasedControlComponent.ActionType.Move)
            Collider.enabled = false;
    }

    private void OnMoveStart(EventContextBase context)
    {
        Collider.enabled = true;
    }

    public override void Start()
    {
    }

    public void OnMouseDown()
    {
        if (BlockClick)
            return;

        if (Parent.GridController.SelectedGridPoint == Waypoint)
        {
            this.Notify<MovementConfirmationEvent>(new EventContextBase(this));
            return;
        }

        Parent.GridController.SetTarget(Waypoint);
        // OnMouseDown returns early until this coroutine clears BlockClick 0.1 seconds later.
        StartCoroutine(BlockClickForWhile());
    }

    public IEnumerator BlockClickForWhile()
    {
        BlockClick = true;
        yield return new WaitForSeconds(0.1f);
        BlockClick = false;
    }
}
