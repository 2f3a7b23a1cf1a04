/*
 * StartTimer stops any running countdown and starts a new one. The countdown subtracts
 * fixedDeltaTime once per fixed step from TimeToPause and then calls Debug.Break. Example: 2
 * seconds at 0.02 per step takes 100 steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedPause : MonoBehaviour {

	public float TimeRemaining;
	Coroutine Timer;
	public float TimeToPause = 2f;

	public void StartTimer() {
		if (Timer != null) {
			StopCoroutine(Timer);
			Timer = null;
		}
		Timer = StartCoroutine (Pause ());
	}

	public IEnumerator Pause() {
		TimeRemaining = TimeToPause;
		while (TimeRemaining > 0f) {
			yield return new WaitForFixedUpdate ();
			TimeRemaining -= Time.fixedDeltaTime;
		}
		TimeRemaining = 0f;
		Timer = null;
		Debug.Break ();
	}
}
