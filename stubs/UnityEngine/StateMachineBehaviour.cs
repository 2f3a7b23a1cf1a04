// Stand-in for Unity's UnityEngine.StateMachineBehaviour, AnimationClip (with its AnimationEvents) and UnityEngine.Animations.AnimatorControllerPlayable (not Unity): the Animator stand-in calls the OnState* overloads (both the 3- and the 5-argument form) of the behaviours on its states.
using System;

namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller) { }
    }

    public class AnimationClip : Object
    {
        public AnimationClip() { }
        public AnimationClip(string name, float length, bool loop = false) { this.name = name; this.length = length; isLooping = loop; }
        public float length { get; set; }
        public bool isLooping { get; set; }
        // Animation events: the Animator playing a state with this clip sends each one's function to its GameObject when the clip passes its time.
        public AnimationEvent[] events { get => m_events.ToArray(); set { m_events.Clear(); if (value != null) m_events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) => m_events.Add(evt);
        readonly System.Collections.Generic.List<AnimationEvent> m_events = new System.Collections.Generic.List<AnimationEvent>();
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }
}

namespace UnityEngine.Animations
{
    public struct AnimatorControllerPlayable { }
}
