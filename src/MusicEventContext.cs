/*
 * Event context carrying one AudioClip in MusicClip.
 */
using UnityEngine;

public class MusicEventContext : EventContextBase
{
	public MusicEventContext(MyBehaviour source, AudioClip clip) : base(source)
	{
		MusicClip = clip;
	}

	public AudioClip MusicClip;
}
