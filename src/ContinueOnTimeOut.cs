using UnityEngine;

/// <summary>
/// This class implements the behaviour of continuing a chase to next goal if a timer has run out,
/// as opposed to defeating the player if they don't hit the trigger on time.
/// </summary>
public class ContinueOnTimeOut : MyBehaviour
{
    public ChaseSystemHub Chase;
    public override void Start()
    {
        base.Start();
        Chase = ParentSystemHub as ChaseSystemHub;
    }

    /// <summary>
    /// Standard event subscription
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.Subscribe<TimerRunOutEvent>(OnTimerRunOut);
    }

    private void OnTimerRunOut(EventContextBase context)
    {
        // The last goal never auto-advances, so timing out there does nothing here.
        if (Chase.CurrentGoal < Chase.ChasePath.Count - 1)
        {
            // Asks for the next goal through the same event an advance trigger uses.
            this.Notify<AdvanceChaseEvent>(new SetGoalEventContext(this, Chase.CurrentGoal + 1));
        }        
    }
}
