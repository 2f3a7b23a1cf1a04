/*
 * At Start, waits through the Timeline for the attached ParticleSystem's main duration, then
 * destroys this GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemAutoremove : MyBehaviour
{
    public override void Start()
    {
        base.Start();

        StartCoroutine(DestroyParticleSystem());
    }

    IEnumerator DestroyParticleSystem()
    {
        yield return Timeline.WaitForSeconds(GetComponent<ParticleSystem>().main.duration);
        Destroy(gameObject);
    }
}
