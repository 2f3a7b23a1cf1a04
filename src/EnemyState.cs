/*
 * An animator state behaviour that, on entering its state, plays its configured Spine animation on
 * track 0 and reports the change to its parent EnemyStateMachine. When no parent is linked yet, it
 * asks the EnemyStateMachine on the animator's object to initialize, which links every behaviour.
 * If that fails, the enter call is stored and replayed by the machine's next InitializeState.
 */
using UnityEngine;
using UnityEngine.Animations;

public class EnemyState : StateMachineBehaviour
{
    public class ReEntryStructure
    {
        public Animator Anim;
        public AnimatorStateInfo State;
        public int Index;
        public AnimatorControllerPlayable ACP;
    }

    public EnemyStateMachine.EnemyStates State;
    public string StateAnimation;
    public EnemyStateMachine ParentMachine;
    public bool Loop = true;
    public bool ReEnterState;
    public bool NotifyAnimationEnd;
    public ReEntryStructure ReentryInfo;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex, controller);

        if (ParentMachine != null)
        {
            ParentMachine.Animation.state.SetAnimation(0, StateAnimation, Loop);
            ParentMachine.StateChanged(this);                       
        }
        else
        {
            // Initialization assigns ParentMachine on this behaviour too, so it is checked again
            // right after.
            InitStateMachine(animator);
            if (ParentMachine == null)
            {
                ReEnterState = true;
                ReentryInfo = new ReEntryStructure{Anim = animator, Index = layerIndex, ACP = controller, State = stateInfo };
                Debug.Log("Parent element is null. Seems like random order of calling Start procedures.");
            }
            else
            {
                ParentMachine.Animation.state.SetAnimation(0, StateAnimation, Loop);
                ParentMachine.StateChanged(this);
            }
        }
    }
    /// <summary>
    /// Returns false only when the animator's object has no EnemyStateMachine; otherwise it runs
    /// InitializeState and returns true.
    /// </summary>
    protected bool InitStateMachine(Animator animator)
    {
        Debug.Log("Trying to Init machine from within.");
        EnemyStateMachine machine = animator.GetComponent<EnemyStateMachine>();
        if (machine == null)
        {
            Debug.Log("Machine failed to find.");
            return false;
        }
        machine.InitializeState();
        return true;
    }
}
