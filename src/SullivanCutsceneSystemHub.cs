/*
 * Listens for the cutscene trigger event raised by its own children. It passes that event up to
 * its parents once, then listens on its parent for the end of the cutscene.
 */
using UnityEngine;
using Chronos;
using Com.LuisPedroFonseca.ProCamera2D;

/// <summary>
/// Currently unused, in future, used by Sullivan
/// </summary>
[System.Obsolete]
public class SullivanCutsceneSystemHub : SystemHub
{
    public Transform PlayerMoveTarget;

    /// <summary>
    /// Subscribe here for events
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<PlayerEntersCutsceneTriggerEvent>(OnPlayerEntersCutsceneTrigger, this);
    }

    private void OnPlayerEntersCutsceneTrigger(EventContextBase context)
    {
        var c = (PlayerEntersCutsceneTriggerContext)context;
        Log("Player enters - cutscene starts");

        // Dropping the child subscription before re-notifying means later triggers are ignored;
        // the end listener is removed again in OnCutsceneEnds.
        UnsubscribeAsChild<PlayerEntersCutsceneTriggerEvent>(OnPlayerEntersCutsceneTrigger, this);
        Subscribe<CutsceneEndsEvent>(OnCutsceneEnds);

        Notify<PlayerEntersCutsceneTriggerEvent>(context);
    }

    private void OnCutsceneEnds(EventContextBase context)
    {
        Log("Cutscene ends");
        Unsubscribe<CutsceneEndsEvent>(OnCutsceneEnds);
    }
}
