/*
 * Sets Animator bool parameters when a ChaseSignalEvent arrives, using the signal-to-parameter
 * pairs in GoalMapping.
 */
using UnityEngine;

public class SpiderStateControllerExtension : MyBehaviour {
    [System.Serializable]
    public class SignalMapping
    {
        public int Signal;
        public string VarName;
        public bool Value;

        public override string ToString()
        {
            return Signal.ToString() + " , " + VarName + " -> " + Value.ToString();
        }
    }
    public Animator Animator;
    public SignalMapping[] GoalMapping;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ChaseSignalEvent>(OnSignal);
    }

    private void OnSignal(EventContextBase context)
    {
        ChaseSignalEventContext signalCon = context as ChaseSignalEventContext;
        // Every entry whose Signal matches is applied in array order. One signal can therefore
        // change several parameters, and a later entry for the same VarName wins.
        for (int i = 0; i < GoalMapping.Length; i++)
        {
            if(GoalMapping[i].Signal == signalCon.Signal)
            {
                Animator.SetBool(GoalMapping[i].VarName, GoalMapping[i].Value);
            }
        }
    }
}
