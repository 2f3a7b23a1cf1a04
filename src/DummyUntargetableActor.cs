/*
 * An actor that never acts or takes cover; its health is read from a child ExplosiveHealth, and
 * when a health change leaves it at zero or below, it is marked dead and the arena is told an
 * enemy died.
 */
using UnityEngine;
using UnityEngine.Events;

public class DummyUntargetableActor : Actor
{
    ExplosiveHealth HealthScript;

    public override bool CanUseCover { get { return false; } }

    public override int CurrentHealth
    {
        get
        {
            // Looked up on the first read and cached for later reads.
            if (HealthScript == null)
            {
                HealthScript = gameObject.GetComponentInChildren<ExplosiveHealth>();
            }

            return HealthScript.CurrentHealth;
        }
    }

    public override BoxCollider2D ActorCollider
    {
        get
        {
            // Searched on every access rather than cached.
            return GetComponentInChildren<BoxCollider2D>();
        }
    }

    protected override void SubscribeForEvents()
    {
        // Base subscriptions are not added here, only this health listener.
        Subscribe<HealthChangesEvent>(OnHealthChange);
    }

    private void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext cxt = context as HealthChangesContext;

        if (cxt.CurrentHealth <= 0)
        {
            Alive = false;
            BattleArena.EnemyDied();
        }
    }

    public override bool CanAct()
    {
        return false;
    }
}
