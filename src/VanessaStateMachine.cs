/*
 * Turns sky-strike and fan-of-knives trigger events into the SkyStrike and FanOfKnives animator
 * triggers, on top of the base enemy state handling.
 */
using Spine;

public class VanessaStateMachine : EnemyStateMachine
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<SkyStrikeTriggerEvent>(OnSkyStrike);
        Subscribe<FanOfKnivesTriggerEvent>(OnFanOfKnives);
    }

    private void OnFanOfKnives(EventContextBase context)
    {
        StateController.SetTrigger("FanOfKnives");
    }

    private void OnSkyStrike(EventContextBase context)
    {
        StateController.SetTrigger("SkyStrike");
    }
}
