/*
 * Switches the audio mixer to EnteringSnapshot on area enter events and to ExitingSnapshot on exit
 * events, each over its own TransitionTime.
 */
using UnityEngine;
using System;
using UnityEngine.Audio;

public class SoundSnapshotTrigger : MyBehaviour {

	[Serializable]
	public class SnapshotInfo
	{
		public AudioMixerSnapshot Snapshot;
		public float TransitionTime;
	}

	public SnapshotInfo EnteringSnapshot;
	public SnapshotInfo ExitingSnapshot;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		this.Subscribe<ObjectEntersOrExitsAreaEvent>(OnObjectEnter);
	}

	void OnObjectEnter(EventContextBase context)
	{
		var cont=context as AreaEventContext;
		
		if (cont.IsEntering)
		{
			// If a snapshot is missing, that direction is skipped, so only enter or only exit can
			// be given a snapshot.
			if (EnteringSnapshot!=null && EnteringSnapshot.Snapshot!=null)
				EnteringSnapshot.Snapshot.TransitionTo(EnteringSnapshot.TransitionTime);
		}
		else
		{
			if (ExitingSnapshot!=null && ExitingSnapshot.Snapshot!=null)
				ExitingSnapshot.Snapshot.TransitionTo(ExitingSnapshot.TransitionTime);
		}
	}
}
