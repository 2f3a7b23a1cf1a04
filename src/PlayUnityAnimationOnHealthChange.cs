/*
 * Fires an Animator trigger when health drops to zero or below, and fires the Reset trigger on
 * respawn.
 */
using UnityEngine;

public class PlayUnityAnimationOnHealthChange : MyBehaviour
{
    public Animator AnimatorObject;
    public string TriggerName="Fall";
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<HealthChangesEvent>(OnHealthChange);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }
    void OnRespawn(EventContextBase context)
    {
        AnimatorObject.SetTrigger("Reset");
    }
    void OnHealthChange(EventContextBase context)
    {
            HealthChangesContext h = context as HealthChangesContext;
            // This is checked on every health change, so further changes at zero or below fire
            // TriggerName again.
            if (h.CurrentHealth <= 0)
            {
                AnimatorObject.SetTrigger(TriggerName);
            }

    }
}
