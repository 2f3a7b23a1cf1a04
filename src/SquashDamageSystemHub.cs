/*
 * Damages an object squeezed between two areas. When a collider enters one overwatch area while
 * already listed in the other, DealDamage checks whether it spans from the top threshold down to
 * the bottom threshold. If it does not, a DeathWatch repeats that check every fixed step until it
 * succeeds or the collider leaves either area. The thresholds can follow two transforms, and the
 * component also runs in edit mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SquashDamageSystemHub : SystemHubBase
{
    public AreaPopulationOverwatch FirstOverwatch;
    public AreaPopulationOverwatch SecondOverwatch;
    public float TopYTreshold;
    public Transform CopyTopY;
    public float BotYTreshold;
    public Transform CopyBotY;
    public int Damage = 100;
    [ReadOnly]
    public bool Enabled = true;
    public class DeathWatch
    {
        public Collider2D Collider;
        public Coroutine Coroutine;
    }
    /// <summary>
    /// Holds one entry per pending check. CheckDistances removes its own entry on success, and
    /// OnObjectExit stops and removes it when the collider leaves.
    /// </summary>
    List<DeathWatch> DeathWatches = new List<DeathWatch>();
    public override void Start()
    {
        base.Start();
        if (FirstOverwatch != null)
        {
            FirstOverwatch.OnObjectEntry += FirstOverwatch_OnObjectEntry;
            FirstOverwatch.OnObjectExit += OnObjectExit;
        }
        if (SecondOverwatch != null)
        {
            SecondOverwatch.OnObjectEntry += SecondOverwatch_OnObjectEntry;
            SecondOverwatch.OnObjectExit += OnObjectExit;

        }
    }
    public override void Update()
    {
        // ExecuteInEditMode makes this run in the editor too, so the threshold gizmos follow the
        // copied transforms while editing.
        base.Update();
        if (CopyTopY != null)
            TopYTreshold = CopyTopY.position.y;
        if (CopyBotY != null)
            BotYTreshold = CopyBotY.position.y;
    }
    private void FirstOverwatch_OnObjectEntry(AreaPopulationOverwatch.PopulationWatchInfo info)
    {
        // Only colliders present in both areas at once are checked.
        for (int i = 0; i < SecondOverwatch.LoadedObjects.Count; i++)
        {
            if (SecondOverwatch.LoadedObjects[i].Collider == info.Collider)
            {
                bool result = DealDamage(info.Collider);
                if (result == false)
                {
                    DeathWatch dw = new DeathWatch();
                    dw.Collider = info.Collider;
                    dw.Coroutine = StartCoroutine(CheckDistances(dw));
                    DeathWatches.Add(dw);
                }
                break;
            }
        }
    }
    private void OnObjectExit(AreaPopulationOverwatch.PopulationWatchInfo info)
    {
        // Both areas share this handler, so leaving either one ends the watch; only the first
        // matching entry is removed.
        for (int i = 0; i < DeathWatches.Count; i++)
        {
            if (DeathWatches[i].Collider == info.Collider)
            {
                if (DeathWatches[i].Coroutine != null)
                    StopCoroutine(DeathWatches[i].Coroutine);
                DeathWatches.RemoveAt(i);
                break;
            }
        }
    }
    private void SecondOverwatch_OnObjectEntry(AreaPopulationOverwatch.PopulationWatchInfo info)
    {
        for (int i = 0; i < FirstOverwatch.LoadedObjects.Count; i++)
        {
            if (FirstOverwatch.LoadedObjects[i].Collider == info.Collider)
            {
                bool result = DealDamage(info.Collider);
                if (result == false)
                {
                    DeathWatch dw = new DeathWatch();
                    dw.Collider = info.Collider;
                    dw.Coroutine = StartCoroutine(CheckDistances(dw));
                    DeathWatches.Add(dw);
                }
                break;
            }
        }
    }
    public void OnDrawGizmosSelected()
    {
        Color temp = Gizmos.color;
        Gizmos.color = Color.yellow;
        // Draws both thresholds as yellow lines six units wide centred on the object, then
        // restores the previous gizmo colour.
        Vector3 start = new Vector3(transform.position.x - 3, TopYTreshold);
        Vector3 end = new Vector3(transform.position.x + 3, TopYTreshold);
        Gizmos.DrawLine(start, end);
        start.y = BotYTreshold;
        end.y = BotYTreshold;
        Gizmos.DrawLine(start, end);
        Gizmos.color = temp;
    }
    /// <summary>
    /// Both bounds must cross their thresholds. Only a collider with a Health component is damaged.
    /// </summary>
    public bool DealDamage(Collider2D collider)
    {
        // While disabled, every check fails, so existing watches keep polling.
        if (Enabled == false)
            return false;
        // With TopYTreshold 2 and BotYTreshold 0, bounds from -0.1 to 2.1 are damaged, while
        // bounds from 0.5 to 1.5 return false and get watched.
        if (collider.bounds.max.y >= TopYTreshold)
        {
            if (collider.bounds.min.y <= BotYTreshold)
            {
                Health h = collider.GetComponent<Health>();
                if (h != null)
                    h.Damage(Damage, transform.position, Ammo.DamageType.Enviromental);
                // Returns true even without a Health component, which ends any watch on that
                // collider.
                return true;
            }
        }
        return false;
    }
    public IEnumerator CheckDistances(DeathWatch watch)
    {
        while (true)
        {
            bool result = DealDamage(watch.Collider);
            if (result)
            {
                watch.Coroutine = null;
                DeathWatches.Remove(watch);
                break;
            }
            yield return new WaitForFixedUpdate();
        }
    }

}
