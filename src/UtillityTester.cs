/*
 * At Start, logs the SerializationTag of each ISerializeLevelObject returned by
 * Utilities.FindObjectsOfIType.
 */
using System.Collections.Generic;
using UnityEngine;

public class UtillityTester : MonoBehaviour {

	// Use this for initialization
	void Start () {
		List<ISerializeLevelObject> held = Utilities.FindObjectsOfIType<ISerializeLevelObject>();
		for (int i = 0; i < held.Count; i++) {
			Debug.Log (held [i].SerializationTag);
		}
	}
}
