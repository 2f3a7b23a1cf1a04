/*
 * Drives Sullivan's dynamite attacks through the animator's SpecialAction and ActionType
 * parameters. A dynamite-throw or bundle-throw event raises SpecialAction with ActionType 1 or 2.
 * The dynamite_throw or dynamite_fall animation event then notifies the release or split event and
 * lowers SpecialAction.
 */
using Spine;

public class SullivanStateMachine : EnemyStateMachine
{
    protected override void Animation_Event(TrackEntry trackEntry, Spine.Event e)
    {
        base.Animation_Event(trackEntry, e);
        switch (e.ToString())
        {
            case "dynamite_throw":
                Notify<SullivanDynamiteReleaseEvent>(new EventContextBase(this), false);
                // SpecialAction is cleared after the notify. ActionType keeps its last value.
                StateController.SetBool("SpecialAction", false);
                break;

            case "dynamite_fall":
                Notify<SullivanBundleSplitEvent>(new EventContextBase(this), false);
                // The same clearing applies after the bundle split is notified.
                StateController.SetBool("SpecialAction", false);
                break;
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<SullivanDynamiteThrowEvent>(OnSullyDynamite);
        Subscribe<SullivanBundleThrowEvent>(OnSulluBundle);
    }

    private void OnSulluBundle(EventContextBase context)
    {
        StateController.SetBool("SpecialAction", true);
        StateController.SetInteger("ActionType", 2);
    }

    private void OnSullyDynamite(EventContextBase context)
    {
        StateController.SetBool("SpecialAction", true);
        StateController.SetInteger("ActionType", 1);
    }
}
