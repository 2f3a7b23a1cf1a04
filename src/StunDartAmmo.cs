using UnityEngine;

/// <summary>
/// Empty behaviour; it holds no stun logic.
/// </summary>
public class StunDartAmmo : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
