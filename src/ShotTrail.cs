using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Use this component on a Trail prefab so it can run the particle effect and be destroyed while leaving enough of the trail behind to finish the decay.
/// </summary>
/// 

public class ShotTrail : MyBehaviour
{
    public string SortingLayer;
    public int SortingOrder;

    private TrailRenderer Renderer;
    private ParticleSystem Particles;

    #region Unity Functions
    public override void Start()
    {
        base.Start();
        Renderer = GetComponent<TrailRenderer>();
        Particles = GetComponent<ParticleSystem>();
        if (Particles != null)
        {
            Particles.Play();
        }
        Renderer.sortingLayerName = SortingLayer;
        Renderer.sortingOrder = SortingOrder;
    }
    #endregion

    #region Public Functions
    public void ShotDestruction()
    {
        // Detaches from the shot so the trail survives after the parent is destroyed.
        transform.parent = transform.parent.parent;
        StartCoroutine(DelayDestruction());
    }
    #endregion

    #region Coroutines

    private IEnumerator DelayDestruction()
    {
        if (Particles != null)
        {
            Particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        // Shortens the trail so it fades within the 1.5 s wait.
        Renderer.time = 0.4f;
        yield return new WaitForSeconds(1.5f);

        float failSafe = 0;
        if (Particles != null)
        {
            // Waits for the particles to die out, with a cap of about 10 seconds of fixed steps.
            while (Particles.particleCount > 0 && failSafe < 10)
            {
                failSafe += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
        }
        
        Destroy(gameObject);
    }
    #endregion
}
