using UnityEngine;

/// <summary>
/// Carries a sequencer signal number (0 means no signal).
/// </summary>
public class SequencerSignalEventContext : EventContextBase
{
    public SequencerSignalEventContext(MyBehaviour source, int signal) : base(source)
    {
        Signal = signal;
    }

    public int Signal;
}
