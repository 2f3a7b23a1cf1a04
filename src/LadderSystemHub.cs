/*
 * Ladder that lets the player climb by interaction, tracking the climber in CurrentUser and
 * reporting rung positions derived from its pivot, step spacing and step count. Interacting
 * toggles between taking and releasing the ladder and notifies PlayerInteractsWithLadderEvent
 * either way. During a battle it stops forwarding interactable registration and resumes when the
 * battle ends. Gizmo helpers draw the rungs and preview where player and enemy actors stand at the
 * bottom and land at the top.
 */
using GALDEVIO;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LadderSystemHub : SystemHubBase
{
    public Vector2 BottomPivotPoint;
    public float StepDistance;
    public bool FacingRight = true;
    public int StepCount = 6;
    public float LastStepDistance = 2.285f;
    public GameObject CurrentUser;
    public InteractObjectControl InteractScript;
    [HideInInspector]
    public bool DebugOptions = false;

    public float TopTreshold
    {
        get
        {
            // A position y of 10 with a pivot y of -1 gives a bottom of 9, and six steps of 0.5
            // put the top at 12.
            return BottomTreshold + StepCount * StepDistance;
        }
    }

    public float BottomTreshold
    {
        get
        {
            return (transform.position.y + BottomPivotPoint.y);
        }
    }

    public override void Start()
    {
        base.Start();
        if (InteractScript == null)
            InteractScript = GetComponentInChildren<InteractObjectControl>();
        // Linking the control back to this ladder makes its StopInteractingOnUnregister true.
        InteractScript.InteractableScript = this;
    }

    public void OnDrawGizmos()
    {
        // The yellow line marks the top threshold raised by LastStepDistance and points three
        // units toward the facing side.
        Vector2 TopTreshold = new Vector2(transform.position.x, this.TopTreshold + LastStepDistance);
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(TopTreshold, TopTreshold + new Vector2(FacingRight ? 3 : -3, 0));
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;

        float curTreshold = transform.position.y + BottomPivotPoint.y;
        // The pivot's x offset is mirrored when the ladder faces left.
        float curOffsetX = transform.position.x + BottomPivotPoint.x * (FacingRight ? 1 : -1);
        for (int i = 0; i < StepCount; ++i)
        {
            Gizmos.DrawLine(new Vector2(curOffsetX - 1, curTreshold + i * StepDistance),
                            new Vector2(curOffsetX + 1, curTreshold + i * StepDistance));
        }
        Gizmos.DrawLine(new Vector2(curOffsetX, curTreshold), new Vector2(curOffsetX, this.TopTreshold));
        Gizmos.DrawLine(new Vector2(transform.position.x, curTreshold), new Vector2(transform.position.x, this.TopTreshold));
        Gizmos.DrawLine(new Vector2(transform.position.x - 2, this.TopTreshold), new Vector2(transform.position.x + 2, this.TopTreshold));
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<BattleEnteredEvent>(OnBattleEnter);
        SubscribeAsChild<ButtonTriggerFiresEvent>(OnInteract, this);
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
        ForwardEvent<ForceOutOfInteractibleEvent>(this);
        ForwardEventToChildren<InputControllerConnectionChangesEvent>();
    }

    private void OnBattleEnter(EventContextBase context)
    {
        // The two handlers swap subscriptions, so each runs once per battle start and end.
        Unsubscribe<BattleEnteredEvent>(OnBattleEnter);
        StopForwardingEvent<RegisterInteractableEvent>(this);
        StopForwardingEvent<UnregisterInteractableEvent>(this);

        Subscribe<BattleEndsEvent>(OnBattleEnd);
    }

    private void OnBattleEnd(EventContextBase context)
    {
        Subscribe<BattleEnteredEvent>(OnBattleEnter);
        Unsubscribe<BattleEndsEvent>(OnBattleEnd);

        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
    }

    private void OnInteract(EventContextBase context)
    {
        // A free ladder is taken by the player; an occupied one is released, and the event then
        // carries a null ladder.
        if(CurrentUser == null)
        {
            CurrentUser = GameControl.Instance.Player.gameObject;
            Notify<PlayerInteractsWithLadderEvent>(new LadderEventContext(this, this));
        }
        else
        {
            CurrentUser = null;
            Notify<PlayerInteractsWithLadderEvent>(new LadderEventContext(this, null));
        }
    }

    public void OnTopReached()
    {
        // Sends the child interact control with ForceOutOfInteractibleEvent when the climber
        // reaches the top.
        Notify<ForceOutOfInteractibleEvent>(new RegisterEventContext(this, InteractScript));
    }

    public int GetCurrentStep(Vector2 userOffset)
    {
        int curStepCount = 0;
        // Needs CurrentUser to be set. With a bottom of 9, StepDistance 0.5, user y 11.3 and
        // offset y 0.2, the height is 2.1 and the step is 4; heights at or below zero give step 0,
        // and results above StepCount are clamped to it.
        float fixedHeight = CurrentUser.transform.position.y - userOffset.y - BottomTreshold;
        if (fixedHeight > 0)
        {
            curStepCount = Mathf.FloorToInt(fixedHeight / StepDistance);
        }

        if (curStepCount > StepCount)
        {
            curStepCount = StepCount;
        }

        return curStepCount;
    }

    public void DrawPlayerActorGizmo(PlayerActor act)
    {
        Vector3 size = act.ActorCollider.size;
        size.z = 1;
        Vector2 collOffset = act.ActorCollider.offset;
        Vector3 tipPos = transform.position;
        tipPos.y += BottomPivotPoint.y + act.MovementController.LadderOffset.y;
        // Places the actor's ladder offset at the pivot, mirrored on x when facing left, and adds
        // the collider offset to get the cube centre.
        tipPos.x += (FacingRight ? 1 : -1) * (BottomPivotPoint.x + act.MovementController.LadderOffset.x);
        Vector3 charPos = tipPos + (Vector3)collOffset;

        // Gizmos.color is saved and restored so other gizmo drawing keeps its colour.
        Color oldColor = Gizmos.color;
        Color actColor = Color.cyan;
        actColor.a = 0.3f;
        Gizmos.color = actColor;
        Gizmos.DrawCube(charPos, size);
        Vector2 finalPosition = new Vector2(tipPos.x + (FacingRight ? 1.5355f : -1.5355f), TopTreshold + 2.285f);
        finalPosition += collOffset;
        Gizmos.DrawCube(finalPosition, size);
        Gizmos.color = oldColor;
    }

    public void DrawEnemyActorGizmo(EnemyActor act)
    {
        Vector3 size = act.ActorCollider.size;
        size.z = 1;
        Vector2 collOffset = act.ActorCollider.offset;
        Vector3 tipPos = transform.position;
        tipPos.y += BottomPivotPoint.y + act.MovementController.LadderOffset.y;
        tipPos.x += (FacingRight ? 1 : -1) * (BottomPivotPoint.x + act.MovementController.LadderOffset.x);
        Vector3 charPos = tipPos + (Vector3)collOffset;

        Color oldColor = Gizmos.color;
        Color actColor = Color.red;
        actColor.a = 0.3f;
        Gizmos.color = actColor;
        Gizmos.DrawCube(charPos, size);
        Vector2 movVector = Vector2.zero;
        // The top landing is the sum of the enemy's LadderPullUp steps, with x applied opposite to
        // the facing direction.
        for (int i = 0; i < act.LadderPullUp.Count; ++i)
            movVector += act.LadderPullUp[i].Position;

        Vector2 finalPosition = new Vector2(tipPos.x + (FacingRight ? -movVector.x : movVector.x), TopTreshold + movVector.y);
        finalPosition += collOffset;
        Gizmos.DrawCube(finalPosition, size);
        Gizmos.color = oldColor;
    }
}
