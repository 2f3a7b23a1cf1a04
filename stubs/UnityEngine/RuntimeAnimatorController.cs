// Stand-in for Unity's UnityEngine.RuntimeAnimatorController (not Unity). Controller assets are data, so the host/tests build one in code:
//   var c = new RuntimeAnimatorController();            // layer 0 is "Base Layer"
//   c.AddState("Idle", 1f, loop: true); c.AddState("Shoot", 0.5f, tag: "Attack");
//   c.AddTransition("Idle", "Shoot").WhenTrigger("Shoot"); c.AddTransition("Shoot", "Idle").AtExitTime(1f);
//   c.AddAnyStateTransition("Die").WhenBool("Dead", true); c.AddBehaviour<MyState>("Shoot");
// The first state added on a layer is its default state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Unlike Unity's AnimatorConditionMode, there is no NotEqual (7) member. Ready treats any
        /// value not named here, such as (ConditionMode)7, as not-equal against the threshold.
        /// </summary>
        public enum ConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6 }

        public class Condition
        {
            public string parameter; public ConditionMode mode; public float threshold;
            internal int parameterHash;
        }

        public class State
        {
            public string name, tag;
            public float length = 1f, speed = 1f;
            public bool loop;
            public int layer;
            public AnimationClip motion;
            public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public readonly List<Transition> transitions = new List<Transition>();
            internal int nameHash, fullPathHash, tagHash;
        }

        public class Transition
        {
            public State source;            // null: from any state
            public State destination;
            public readonly List<Condition> conditions = new List<Condition>();
            public bool hasExitTime;
            public float exitTime = 1f;       // normalized
            public float duration;            // seconds when hasFixedDuration, else a fraction of the source's length
            public bool hasFixedDuration = true;
            public float offset;              // normalized start time in the destination
            public bool canTransitionToSelf = true;
            internal RuntimeAnimatorController owner;

            public Transition When(string parameter, ConditionMode mode, float threshold = 0f, AnimatorControllerParameterType type = AnimatorControllerParameterType.Float)
            {
                conditions.Add(new Condition { parameter = parameter, mode = mode, threshold = threshold, parameterHash = Animator.StringToHash(parameter) });
                owner.Declare(parameter, type);
                return this;
            }
            public Transition WhenTrigger(string trigger) => When(trigger, ConditionMode.If, 0f, AnimatorControllerParameterType.Trigger);
            public Transition WhenBool(string parameter, bool value) => When(parameter, value ? ConditionMode.If : ConditionMode.IfNot, 0f, AnimatorControllerParameterType.Bool);
            public Transition WhenInt(string parameter, ConditionMode mode, int value) => When(parameter, mode, value, AnimatorControllerParameterType.Int);
            public Transition WhenFloat(string parameter, ConditionMode mode, float value) => When(parameter, mode, value, AnimatorControllerParameterType.Float);
            public Transition AtExitTime(float normalizedExitTime = 1f) { hasExitTime = true; exitTime = normalizedExitTime; return this; }
        }

        internal readonly List<string> m_layerNames = new List<string> { "Base Layer" };
        internal readonly List<float> m_layerWeights = new List<float> { 1f };
        internal readonly List<State> m_states = new List<State>();
        internal readonly List<Transition> m_anyState = new List<Transition>();
        internal readonly List<AnimatorControllerParameter> m_parameters = new List<AnimatorControllerParameter>();
        readonly Dictionary<int, State> m_default = new Dictionary<int, State>();

        public RuntimeAnimatorController() { name = "Controller"; }

        public int layerCount => m_layerNames.Count;

        public int AddLayer(string layerName, float defaultWeight = 0f) { m_layerNames.Add(layerName); m_layerWeights.Add(defaultWeight); return m_layerNames.Count - 1; }

        public State AddState(string stateName, float length = 1f, bool loop = false, string tag = null, int layer = 0)
        {
            while (m_layerNames.Count <= layer) AddLayer("Layer " + m_layerNames.Count);
            var s = new State
            {
                name = stateName, tag = tag ?? "", length = length, loop = loop, layer = layer,
                nameHash = Animator.StringToHash(stateName), tagHash = Animator.StringToHash(tag ?? ""),
                fullPathHash = Animator.StringToHash(m_layerNames[layer] + "." + stateName)
            };
            m_states.Add(s);
            if (!m_default.ContainsKey(layer)) m_default[layer] = s;
            return s;
        }
        public State AddState(string stateName, AnimationClip clip, string tag = null, int layer = 0)
        {
            var s = AddState(stateName, clip != null ? clip.length : 1f, clip != null && clip.isLooping, tag, layer);
            s.motion = clip;
            return s;
        }

        public Transition AddTransition(string from, string to, int layer = 0)
        {
            var t = new Transition { owner = this, source = from == null ? null : Get(from, layer), destination = Get(to, layer) };
            if (t.source == null) m_anyState.Add(t); else t.source.transitions.Add(t);
            return t;
        }
        public Transition AddAnyStateTransition(string to, int layer = 0) => AddTransition(null, to, layer);

        public T AddBehaviour<T>(string stateName, int layer = 0) where T : StateMachineBehaviour
        {
            var b = ScriptableObject.CreateInstance<T>();
            AddBehaviour(stateName, b, layer);
            return b;
        }
        public void AddBehaviour(string stateName, StateMachineBehaviour behaviour, int layer = 0) => Get(stateName, layer).behaviours.Add(behaviour);

        public void AddParameter(string parameterName, AnimatorControllerParameterType type, float defaultValue = 0f)
        {
            m_parameters.RemoveAll(p => p.name == parameterName);
            m_parameters.Add(new AnimatorControllerParameter { name = parameterName, type = type, defaultFloat = defaultValue, defaultInt = (int)defaultValue, defaultBool = defaultValue != 0f });
        }
        internal void Declare(string parameterName, AnimatorControllerParameterType type)
        {
            if (!m_parameters.Any(p => p.name == parameterName)) AddParameter(parameterName, type);
        }

        State Get(string stateName, int layer)
        {
            var s = m_states.FirstOrDefault(x => x.layer == layer && x.name == stateName);
            if (s == null) throw new ArgumentException("No state '" + stateName + "' on layer " + layer + " of controller " + name);
            return s;
        }

        internal State DefaultState(int layer) => m_default.TryGetValue(layer, out var s) ? s : null;
        internal State FindState(int layer, int hash) => m_states.FirstOrDefault(s => s.layer == layer && (s.nameHash == hash || s.fullPathHash == hash));

        // The first transition that may fire now: any-state transitions first, then the current state's.
        internal Transition Pick(Animator a, int layer, State current, float prevNorm, float norm)
        {
            foreach (var t in m_anyState)
                if (t.destination.layer == layer && (t.canTransitionToSelf || t.destination != current) && Ready(a, t, current, prevNorm, norm)) return t;
            foreach (var t in current.transitions)
                if (Ready(a, t, current, prevNorm, norm)) return t;
            return null;
        }

        static bool Ready(Animator a, Transition t, State s, float prevNorm, float norm)
        {
            bool exit = t.hasExitTime || t.conditions.Count == 0;
            if (exit)
            {
                float e = t.exitTime;
                bool crossed = s.loop && e < 1f
                    ? Math.Floor(norm - e) > Math.Floor(prevNorm - e) || (prevNorm == 0f && norm >= e)
                    : norm >= e;
                if (!crossed) return false;
            }
            foreach (var c in t.conditions)
            {
                float v = a.ParamValue(c.parameterHash, out _);
                bool ok;
                switch (c.mode)
                {
                    case ConditionMode.If: ok = v != 0f; break;
                    case ConditionMode.IfNot: ok = v == 0f; break;
                    case ConditionMode.Greater: ok = v > c.threshold; break;
                    case ConditionMode.Less: ok = v < c.threshold; break;
                    case ConditionMode.Equals: ok = v == c.threshold; break;
                    default: ok = v != c.threshold; break;
                }
                if (!ok) return false;
            }
            return true;
        }
    }
}
