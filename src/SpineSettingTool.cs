using Spine.Unity;
using UnityEngine;

public class SpineSettingTool : MonoBehaviour {

	[System.Serializable] public class TestAnimation {
		public string Name;
		public int Track;
		public int Ind;
	}
	[HideInInspector]
	public TestAnimation[] Anims;
	public SkeletonAnimation Control;

	/// <summary>
	/// Plays entry ind of Anims on its track, without looping. It either replaces the current
	/// animation or, with add, is queued after the given delay. Indices at or beyond Anims.Length
	/// are ignored.
	/// </summary>
	public void SetAnimation (int ind, bool add = false, float delay = 0f) {
		if (ind < Anims.Length) {
			if (add) {
				Control.state.AddAnimation (Anims [ind].Track, Anims [ind].Name, false, delay);
			} else {
				Control.state.SetAnimation (Anims [ind].Track, Anims [ind].Name, false);
			}
		}
	}
}
