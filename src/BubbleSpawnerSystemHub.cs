using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

/// <summary>
/// Subsystem to spawn a set of moving objects. In this case, the special effects used to defeat enemies with the sigil.
/// Because this was used for showroom purposes, this allows explicit scheduling of the spawn.
/// </summary>
public class BubbleSpawnerSystemHub : SystemHubBase
{
    /// <summary>
    /// Each entry fires once per cycle when the cycle time passes its Time; entries with Time at or
    /// above MaxTime never fire.
    /// </summary>
    public List<MovingObject> Timetable;
    public float MaxTime;

    public Coroutine Spawner;

    [Serializable]
    public class MovingObject
    {
        public MovingBubble Bubble;
        public float Time;
        public Vector2 Origin;
        public Vector2 Destination;
        public Vector2 Oscilation;
        public float Speed;

        public Color Color;
        [HideInInspector]
        public bool ColorSet;
        [HideInInspector]
        public bool Spawned;
    }

    /// <summary>
    /// Draws the gizmos when selected
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (Timetable == null)
        {
            return;
        }
        for (int i = 0; i < Timetable.Count; i++)
        {
            if (Timetable[i].Bubble == null)
            {
                continue;
            }
            // The gizmo colour is picked once and kept, so each entry's origin and destination
            // spheres keep a matching colour between redraws.
            if (!Timetable[i].ColorSet)
            {
                Timetable[i].Color = RandColor();
                Timetable[i].ColorSet = true;
            }
            Gizmos.color = Timetable[i].Color;
            Gizmos.DrawSphere(Timetable[i].Origin, 1);
            Gizmos.DrawSphere(Timetable[i].Destination, 1);
        }
    }

    /// <summary>
    /// Standard event subscription
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEntered);
    }

    /// <summary>
    /// Responds to an actor (usually the player) to start the schedule when the area has been entered.
    /// </summary>
    /// <param name="context"></param>
    private void OnAreaEntered(EventContextBase context)
    {
        AreaEventContext c = context as AreaEventContext;
        if (c.IsEntering)
        {
            if (Spawner != null)
            {
                // All coroutines are stopped, so restarting on re-entry begins the schedule from
                // time zero.
                StopAllCoroutines();
            }
            Spawner = StartCoroutine(Spawn());
        }
        else
        {
            StopAllCoroutines();
            Spawner = null;
        }
    }

    /// <summary>
    /// Colors existing in a pre-defined range, for testing visualization purposes.
    /// </summary>
    /// <returns></returns>
    public Color RandColor()
    {
        return new Color(UnityEngine.Random.Range(0.2f, 0.8f), UnityEngine.Random.Range(0.2f, 0.8f), UnityEngine.Random.Range(0.2f, 0.8f));
    }

    /// <summary>
    /// Coroutine to pump individual bubbles when their time comes.
    /// </summary>
    /// <returns></returns>
    public IEnumerator Spawn()
    {
        // A MaxTime of 0.1 or less disables spawning; otherwise the schedule repeats forever while
        // the area stays entered.
        while (MaxTime > 0.1f)
        {
            float time = 0;
            for (int i = 0; i < Timetable.Count; i++)
            {
                // Spawn flags are cleared at the start of each cycle so every entry spawns again
                // in the next loop.
                Timetable[i].Spawned = false;
            }
            while (time < MaxTime)
            {
                for (int i = 0; i < Timetable.Count; i++)
                {
                    if (time >= Timetable[i].Time && !Timetable[i].Spawned)
                    {
                        if (Timetable[i].Bubble != null)
                        {
                            // Bubbles are parented to the spawner, so they move with it and are
                            // destroyed with it.
                            MovingBubble m = Instantiate(Timetable[i].Bubble, Timetable[i].Origin, Quaternion.identity, transform);
                            m.SetupBubble(Timetable[i].Origin, Timetable[i].Destination, Timetable[i].Speed, Timetable[i].Oscilation);
                        }
                        Timetable[i].Spawned = true;
                    }
                }
                yield return new WaitForFixedUpdate();
                time += Timeline.fixedDeltaTime;
            }
        }
    }
}
