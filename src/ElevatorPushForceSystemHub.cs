/*
 * Marked obsolete. While at least one object with a force solver is in the watched area, a
 * coroutine adds a continuous acceleration to every loaded solver on each fixed step. That
 * acceleration comes from the master elevator's vertical movement in the last step. SolverObjects
 * counts solver entries minus exits and ends the loop when it reaches zero.
 */
using Spine;
using Spine.Unity;using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

[Obsolete]
public class ElevatorPushForceSystemHub : SystemHubBase
{
    public ElevatorSystemHub MasterElevator;
    public bool OnlyNegativeDirection = true; //Can only goes down? Otherwise no push
    public AreaPopulationOverwatch Overwatch;
    
    [ReadOnly]
    public Vector2 MoveDir;

    private int SolverObjects = 0;
    private Coroutine PushCoroutine;

    public override void Start()
    {
        base.Start();

        Overwatch.OnObjectEntry += EntryCallback;
        Overwatch.OnObjectExit += ExitCallbacks;
    }
    
    void ExitCallbacks(AreaPopulationOverwatch.PopulationWatchInfo info)
    {
        if (info.Solver != null)
        {
            // Exits can take the count to zero or below; the PushObjects loop also ends once it is
            // no longer positive.
            SolverObjects--;
            if (SolverObjects <= 0)
            {
                if (PushCoroutine != null)
                    StopCoroutine(PushCoroutine);               
            }
        }
    }
    void EntryCallback(AreaPopulationOverwatch.PopulationWatchInfo info)
    {
        if (info.Solver != null)
        {
            SolverObjects++;

            // Each entry restarts the coroutine, so only one push loop runs at a time.
            if (PushCoroutine != null)
            {
                StopCoroutine(PushCoroutine);
            }
            PushCoroutine = StartCoroutine(PushObjects());
        }
    }

    public IEnumerator PushObjects()
    {
        while(SolverObjects>0)
        {
            // Turns the last step into a rate, e.g. DeltaYPos -0.05 with fixedDeltaTime 0.02 gives
            // y = -0.05 * 4 / 0.02 = -10.
            MoveDir = new Vector2(0, MasterElevator.DeltaYPos * 4f / Timeline.fixedDeltaTime);

            // Upward motion is skipped but the loop keeps waiting, so pushing resumes once the
            // elevator moves down again.
            if (OnlyNegativeDirection && MoveDir.y > 0f)
            {
                yield return new WaitForFixedUpdate();
                continue;
            }

            for (int i = 0; i < Overwatch.LoadedObjects.Count; i++)
            {
                //Apply to all loaded objects
               if (Overwatch.LoadedObjects[i].Solver != null)
               {
                    Overwatch.LoadedObjects[i].Solver.AddAcceleration(MoveDir, ForceSolver.ForceTypes.Continuous, 0f);
               }
            }

            yield return new WaitForFixedUpdate();
        }

        PushCoroutine = null;
    }
}
