// Stand-in for Unity's UnityEngine.Animator, AnimatorStateInfo and AnimatorControllerParameter (not Unity): parameters are kept and a controller built in code (RuntimeAnimatorController) is played: states advance in time, transitions fire on parameters or exit time, and the states' StateMachineBehaviours are called.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Animations;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name, m_Tag;
        internal float m_NormalizedTime, m_Length, m_Speed, m_SpeedMultiplier;
        internal bool m_Loop;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
        public float normalizedTime => m_NormalizedTime;
    }

    public class Animator : Behaviour, ISerializationCallbackReceiver
    {
        // ---- hashes (CRC-32 of the name, as Unity) ----
        static readonly uint[] s_crc = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();
        static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

        public static int StringToHash(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = s_crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int h = (int)(crc ^ 0xFFFFFFFFu);
            lock (s_names) s_names[h] = name;
            return h;
        }

        // ---- parameters ----
        class Param { public string name; public AnimatorControllerParameterType type; public float f; public int i; public bool b; }
        readonly Dictionary<int, Param> m_params = new Dictionary<int, Param>();

        /// <summary>
        /// With create set, an unknown hash becomes a new parameter of the given type, so the Set
        /// methods below accept names the controller never declared; Unity only logs a warning that
        /// the parameter does not exist and changes nothing.
        /// </summary>
        Param GetParam(int hash, AnimatorControllerParameterType type, bool create)
        {
            if (m_params.TryGetValue(hash, out var p)) return p;
            if (!create) return null;
            string n; lock (s_names) s_names.TryGetValue(hash, out n);
            p = new Param { name = n ?? hash.ToString(), type = type };
            m_params[hash] = p;
            return p;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => GetParam(id, AnimatorControllerParameterType.Trigger, true).b = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) { var p = GetParam(id, AnimatorControllerParameterType.Trigger, false); if (p != null) p.b = false; }
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => GetParam(id, AnimatorControllerParameterType.Bool, true).b = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        /// <summary>
        /// An unknown id gives false here (0 from GetInteger) with no warning, where Unity also
        /// logs that the parameter does not exist.
        /// </summary>
        public bool GetBool(int id) => GetParam(id, 0, false)?.b ?? false;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => GetParam(id, AnimatorControllerParameterType.Int, true).i = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => GetParam(id, 0, false)?.i ?? 0;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => GetParam(id, AnimatorControllerParameterType.Float, true).f = value;

        // Value the condition reads: numbers for float/int, 1/0 for bool/trigger.
        internal float ParamValue(int hash, out bool isTrigger)
        {
            isTrigger = false;
            var p = GetParam(hash, 0, false);
            if (p == null) return 0f;
            switch (p.type)
            {
                case AnimatorControllerParameterType.Float: return p.f;
                case AnimatorControllerParameterType.Int: return p.i;
                case AnimatorControllerParameterType.Trigger: isTrigger = true; return p.b ? 1f : 0f;
                default: return p.b ? 1f : 0f;
            }
        }
        internal void ConsumeTrigger(int hash) { var p = GetParam(hash, 0, false); if (p != null && p.type == AnimatorControllerParameterType.Trigger) p.b = false; }

        // ---- controller ----
        RuntimeAnimatorController m_controller;
        readonly List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();
        readonly Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> m_stateBehaviours = new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();
        LayerRun[] m_layers = new LayerRun[0];

        public float speed { get; set; } = 1f;
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_controller;
            set
            {
                m_controller = value;
                foreach (var b in m_behaviours) if (b != null && !m_cloned) DestroyImmediate(b);
                m_cloned = false;
                m_behaviours.Clear();
                m_stateBehaviours.Clear();
                if (value != null)
                {
                    // Each Animator gets its own copies of the controller's behaviours, as in Unity.
                    foreach (var s in value.m_states)
                    {
                        var own = s.behaviours.Select(b => Instantiate(b)).ToArray();
                        foreach (var b in own) b.name = b.name.Replace("(Clone)", "");
                        m_stateBehaviours[s] = own;
                        m_behaviours.AddRange(own);
                    }
                    foreach (var p in value.m_parameters)
                    {
                        var mine = GetParam(StringToHash(p.name), p.type, true);
                        mine.type = p.type; mine.f = p.defaultFloat; mine.i = p.defaultInt; mine.b = p.defaultBool;
                    }
                }
                Rebind();
            }
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => m_behaviours.OfType<T>().ToArray();

        // ---- running state ----
        class LayerRun
        {
            public float weight;
            public RuntimeAnimatorController.State current, next;
            public float time, nextTime;              // seconds in the current / next state
            public float transTime, transDuration;    // elapsed / total of the active transition
            public bool started;
            public RuntimeAnimatorController.State pending; public float pendingNormTime; public float pendingFade;
        }

        public void Rebind()
        {
            int n = m_controller?.layerCount ?? 0;
            m_layers = new LayerRun[n];
            for (int i = 0; i < n; i++) m_layers[i] = new LayerRun { weight = i == 0 ? 1f : m_controller.m_layerWeights[i] };
        }

        static float Norm(RuntimeAnimatorController.State s, float t) => s == null ? 0f : t / (s.length > 0f ? s.length : 1f);

        AnimatorStateInfo Info(int layer, RuntimeAnimatorController.State s, float t)
        {
            if (s == null) return default;
            return new AnimatorStateInfo
            {
                m_FullPath = s.fullPathHash, m_Name = s.nameHash, m_Tag = s.tagHash, m_Length = s.length,
                m_NormalizedTime = Norm(s, t), m_Speed = s.speed, m_SpeedMultiplier = 1f, m_Loop = s.loop
            };
        }

        /// <summary>
        /// A layer index at or past the layer count gives a default AnimatorStateInfo here, where
        /// Unity logs an invalid layer index error.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => layerIndex < m_layers.Length ? Info(layerIndex, m_layers[layerIndex].current, m_layers[layerIndex].time) : default;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
            => layerIndex < m_layers.Length ? Info(layerIndex, m_layers[layerIndex].next, m_layers[layerIndex].nextTime) : default;
        public bool IsInTransition(int layerIndex) => layerIndex < m_layers.Length && m_layers[layerIndex].next != null;

        // Play and CrossFade take effect on the next update, as in Unity.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => Queue(stateNameHash, layer, normalizedTime, 0f);

        // fade > 0: seconds; fade < 0: fraction of the current state's length.
        void Queue(int hash, int layer, float normTime, float fade)
        {
            if (m_controller == null) return;
            for (int l = layer < 0 ? 0 : layer; l < m_layers.Length && (layer < 0 || l == layer); l++)
            {
                var s = m_controller.FindState(l, hash);
                if (s == null) continue;
                m_layers[l].pending = s; m_layers[l].pendingNormTime = normTime; m_layers[l].pendingFade = fade;
                return;
            }
            Debug.LogWarning("Animator.GotoState: State could not be found");
        }

        // A clone (Instantiate) gets its own behaviours and starts from the controller's defaults, as in Unity.
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { m_params.Clear(); m_cloned = true; runtimeAnimatorController = m_controller; }
        bool m_cloned;  // the behaviour list was copied from the original and is not ours to destroy

        // The Animator's own behaviour copies go with it (their OnDisable/OnDestroy run).
        internal override void OnEngineDestroy()
        {
            base.OnEngineDestroy();
            foreach (var b in m_behaviours) if (b != null) DestroyImmediate(b);
            m_behaviours.Clear();
        }

        internal override void EngineUpdate(float deltaTime)
        {
            // Coming back after being disabled or deactivated: start over unless asked to keep the state.
            if (EnableWatch.JustEnabled(this, out bool first) && !first && !keepAnimatorControllerStateOnDisable) Rebind();
            Step(deltaTime);
        }

        void Step(float deltaTime)
        {
            if (m_controller == null) return;
            float dt = deltaTime * speed;
            for (int l = 0; l < m_layers.Length; l++)
            {
                var L = m_layers[l];
                if (!L.started)
                {
                    // The default state is entered unless a Play/CrossFade is already waiting.
                    L.started = true;
                    L.current = L.pending == null ? m_controller.DefaultState(l) : null; L.time = 0f;
                    if (L.current != null) Call(L.current, l, 0);
                }
                if (L.pending != null)
                {
                    var p = L.pending; L.pending = null;
                    if (p != L.current || !float.IsNegativeInfinity(L.pendingNormTime) || L.pendingFade != 0f) Begin(l, p, L.pendingFade, L.pendingNormTime);
                }

                float prevNorm = Norm(L.current, L.time);
                float prevTime = L.time;
                L.time += dt * (L.current?.speed ?? 1f);
                FireEvents(L.current, prevTime, L.time);
                if (L.next != null)
                {
                    FireEvents(L.next, L.nextTime, L.nextTime + dt * L.next.speed);
                    L.nextTime += dt * L.next.speed;
                    L.transTime += dt;
                    if (L.transTime >= L.transDuration) Finish(l);
                }
                // Transitions are looked for only while no transition runs, so none can interrupt
                // another; Unity can interrupt a running transition when its interruption source
                // allows it.
                if (L.next == null && L.current != null)
                {
                    var t = m_controller.Pick(this, l, L.current, prevNorm, Norm(L.current, L.time));
                    if (t != null)
                    {
                        foreach (var c in t.conditions) if (c.mode == RuntimeAnimatorController.ConditionMode.If) ConsumeTrigger(c.parameterHash);
                        float dur = t.hasFixedDuration ? t.duration : t.duration * L.current.length;
                        Begin(l, t.destination, dur, t.offset);
                    }
                }
                if (L.current != null) Call(L.current, l, 1);
                if (L.next != null) Call(L.next, l, 1);
            }
        }

        // The clip's animation events whose time lies in [from, to) (wrapping for looping clips) go to this GameObject.
        void FireEvents(RuntimeAnimatorController.State s, float from, float to)
        {
            var clip = s?.motion;
            if (clip == null || to <= from) return;
            float len = clip.length > 0f ? clip.length : 1f;
            foreach (var e in clip.events)
            {
                bool hit = clip.isLooping
                    ? System.Math.Ceiling((to - e.time) / len) > System.Math.Ceiling((from - e.time) / len)
                    : e.time >= from && e.time < to;
                if (!hit) continue;
                // The argument is the first value that is set, in the order object, string, int,
                // float, whatever the receiving method takes; Unity passes the event's parameter
                // that matches the method's parameter type.
                object arg = e.objectReferenceParameter != null ? e.objectReferenceParameter : !string.IsNullOrEmpty(e.stringParameter) ? e.stringParameter
                    : e.intParameter != 0 ? e.intParameter : e.floatParameter != 0f ? (object)e.floatParameter : null;
                SendMessage(e.functionName, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Enter the destination now; the source is exited when the transition ends (at once when it has no duration).
        void Begin(int l, RuntimeAnimatorController.State dest, float duration, float normTime)
        {
            var L = m_layers[l];
            if (L.current == null) duration = 0f;
            if (duration < 0f) duration = -duration * (L.current?.length ?? 0f);
            float start = float.IsNegativeInfinity(normTime) ? 0f : normTime * dest.length;
            if (L.next != null) Finish(l);
            L.next = dest; L.nextTime = start; L.transTime = 0f; L.transDuration = duration;
            Call(dest, l, 0);
            if (duration <= 0f) Finish(l);
        }

        void Finish(int l)
        {
            var L = m_layers[l];
            var old = L.current;
            L.current = L.next; L.time = L.nextTime; L.next = null;
            if (old != null) Call(old, l, 2, true);
        }

        // kind: 0 enter, 1 update, 2 exit. Both overloads are called, as Unity calls both.
        void Call(RuntimeAnimatorController.State s, int layer, int kind, bool exiting = false)
        {
            if (!m_stateBehaviours.TryGetValue(s, out var list) || list.Length == 0) return;
            var L = m_layers[layer];
            var info = Info(layer, s, s == L.current ? L.time : s == L.next ? L.nextTime : 0f);
            // Each call gets a new default AnimatorControllerPlayable, not one tied to this
            // Animator's graph as in Unity.
            var playable = new AnimatorControllerPlayable();
            foreach (var b in list)
            {
                if (b == null) continue;
                switch (kind)
                {
                    case 0: b.OnStateEnter(this, info, layer); b.OnStateEnter(this, info, layer, playable); break;
                    case 1: b.OnStateUpdate(this, info, layer); b.OnStateUpdate(this, info, layer, playable); break;
                    default: b.OnStateExit(this, info, layer); b.OnStateExit(this, info, layer, playable); break;
                }
            }
        }
    }
}
