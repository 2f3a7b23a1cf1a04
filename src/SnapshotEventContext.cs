/*
 * Event context bundling three audio mixer snapshots, for music, effects and voice, each with its
 * own transition time, which defaults to 1. The values are stored as given, with no checks.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SnapshotEventContext : EventContextBase
{
	public SnapshotEventContext(MyBehaviour source, AudioMixerSnapshot musicSnap, AudioMixerSnapshot sfxSnap, AudioMixerSnapshot voiceSnap, float musicTransTime = 1f, float sfxTransTime = 1f, float voiceTransTime = 1f) 
		: base(source) {
		MusicSnapshot = musicSnap;
		SFXSnapshot = sfxSnap;
		VoiceSnapshot = voiceSnap;
		MusicTransitionTime = musicTransTime;
		SFXTransitionTime = sfxTransTime;
		VoiceTransitionTime = voiceTransTime;
	}

	public AudioMixerSnapshot MusicSnapshot;
	public AudioMixerSnapshot SFXSnapshot;
	public AudioMixerSnapshot VoiceSnapshot;
	public float MusicTransitionTime;
	public float SFXTransitionTime;
	public float VoiceTransitionTime;
}
