/*
 * Scripts a car decoupling. Decouple slides the decoupling parent to the left on a speed curve. If
 * a chain skeleton is set, it also plays the break animation once and loops the broken idle after
 * the break completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

/// <summary>
/// Use this component to script a simple Car decoupling sequence.
/// </summary>
public class TrainDecouplingScript : MyBehaviour
{
    // Parameters
    public Transform DecouplingParent;
    public AnimationCurve SpeedCurve;
    public SkeletonAnimation ChainBreak;
    public string BreakAnimation;
    public string IdleBrokenAnimation;
    public float Time;

    // State
    private bool Broken = false;

    #region Public Functions
    public void Decouple()
    {
        StartCoroutine(MoveCar());
        if (ChainBreak != null)
        {
            ChainBreak.AnimationState.Complete += AnimationState_Complete;
            ChainBreak.AnimationState.SetAnimation(0, BreakAnimation, false);
            Broken = true;
        }
    }

    /// <summary>
    /// Runs on each Complete of the chain skeleton's state; Broken is set in Decouple before any
    /// completion can arrive.
    /// </summary>
    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (Broken)
        {
            ChainBreak.AnimationState.SetAnimation(0, IdleBrokenAnimation, true);
        }
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// SpeedCurve is read as units per second at elapsed time t, and each fixed step moves the
    /// parent left by that value times the timestep. A curve constant at 2 with Time 3 moves the
    /// parent about 6 units, and the loop ends once t reaches Time.
    /// </summary>
    public IEnumerator MoveCar()
    {
        float t = 0;
        while (t < Time)
        {
            float spd = SpeedCurve.Evaluate(t) * Timeline.fixedDeltaTime;
            DecouplingParent.position = new Vector3(DecouplingParent.position.x - spd, DecouplingParent.position.y, DecouplingParent.position.z);
            yield return new WaitForFixedUpdate();
            t += Timeline.fixedDeltaTime;
        }
    }
    #endregion
}
