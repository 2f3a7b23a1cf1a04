/*
 * Spawns chosenEffect at this transform, destroys it after loopTimeLimit seconds, then spawns it
 * again, for as long as the coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class loopScript : MonoBehaviour
{

	public GameObject chosenEffect;

	public float loopTimeLimit = 2f;

	void Start()
	{
		PlayEffect();
	}

	public void PlayEffect()
	{
		// The string form of StartCoroutine means StopCoroutine("EffectLoop") can halt the loop.
		StartCoroutine("EffectLoop");
	}

	IEnumerator EffectLoop()
	{
		GameObject effectPlayer = (GameObject) Instantiate(chosenEffect,transform.position, transform.rotation);

		yield return new WaitForSeconds(loopTimeLimit);

		Destroy(effectPlayer);

		// Each pass starts a new coroutine to continue the loop.
		PlayEffect();

	}
}
