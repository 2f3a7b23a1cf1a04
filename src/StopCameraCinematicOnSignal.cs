/*
 * Stops a ProCamera2D cinematic when a sequencer signal equal to Signal is broadcast.
 */
using UnityEngine;

public class StopCameraCinematicOnSignal : MyBehaviour
{
    public Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics Cinematic;
    public int Signal;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<SequencerSignalEvent>(OnSignal);
    }

    private void OnSignal(EventContextBase context)
    {
        SequencerSignalEventContext signalContext = context as SequencerSignalEventContext;
        // Any other signal value is ignored.
        if (signalContext.Signal == Signal)
        {
            Debug.Log("Stopping Cinematic");
            Cinematic.Stop();
        }
    }
}
