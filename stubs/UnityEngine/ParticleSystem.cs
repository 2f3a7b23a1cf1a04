// Stand-in for Unity's UnityEngine.ParticleSystem and its modules (not Unity): nothing is drawn; playing, emitting and particle lifetimes are counted (emission rate x time, each particle living startLifetime), the module values are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    /// <summary>
    /// Only Constant and TwoConstants exist in this stub, so the curve branch of Evaluate is never
    /// reached by a named mode; Unity's enum also has Curve (1) and TwoCurves (2).
    /// </summary>
    public enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; curve = null; }
            public float constant { get => constantMax; set { constantMax = value; constantMin = value; } }
            public float Evaluate(float time) => mode == ParticleSystemCurveMode.Constant ? constantMax
                : mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) * 0.5f
                : curve != null ? curve.Evaluate(time) * curveMultiplier : constantMax;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // Module values live here; the module structs are views onto them, as in Unity.
        internal float m_duration = 5f, m_simulationSpeed = 1f;
        internal bool m_loop = true, m_playOnAwake = true, m_emissionEnabled = true;
        internal MinMaxCurve m_startLifetime = 5f, m_rateOverTime = 10f;
        internal int m_maxParticles = 1000;

        /// <summary>
        /// Only duration and startLifetime are exposed here, so loop, play on awake, simulation
        /// speed and max particles keep their field defaults; Unity's MainModule lets scripts set
        /// each of these.
        /// </summary>
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem p) { ps = p; }
            public float duration { get => ps.m_duration; set => ps.m_duration = value; }
            public MinMaxCurve startLifetime { get => ps.m_startLifetime; set => ps.m_startLifetime = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem p) { ps = p; }
            public bool enabled { get => ps.m_emissionEnabled; set => ps.m_emissionEnabled = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        readonly List<float> m_lives = new List<float>();
        float m_time, m_emitCarry;
        bool m_playing, m_paused, m_emitting;

        public int particleCount => m_lives.Count;

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var p in Systems(withChildren))
            {
                if (!p.m_playing) p.m_time = 0f;
                p.m_playing = true; p.m_paused = false; p.m_emitting = true;
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in Systems(withChildren))
            {
                p.m_emitting = false; p.m_paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { p.m_lives.Clear(); p.m_playing = false; p.m_time = 0f; }
            }
        }
        public void Emit(int count) { for (int i = 0; i < count && m_lives.Count < m_maxParticles; i++) m_lives.Add(m_startLifetime.Evaluate(0f)); }

        internal override void EngineUpdate(float deltaTime)
        {
            if (EnableWatch.JustEnabled(this, out _) && m_playOnAwake) Play(false);
            if (!m_playing || m_paused) return;
            float dt = deltaTime * m_simulationSpeed;
            for (int i = m_lives.Count - 1; i >= 0; i--) if ((m_lives[i] -= dt) <= 0f) m_lives.RemoveAt(i);
            if (m_emitting)
            {
                m_time += dt;
                if (m_emissionEnabled)
                {
                    // Emission here counts only the rate over time, evaluated at the cycle's
                    // normalized time; Unity also emits bursts and particles by distance
                    // travelled.
                    m_emitCarry += m_rateOverTime.Evaluate(m_duration > 0f ? m_time / m_duration : 0f) * dt;
                    int n = (int)m_emitCarry; m_emitCarry -= n;
                    Emit(n);
                }
                if (m_time >= m_duration) { if (m_loop) m_time -= m_duration; else m_emitting = false; }
            }
            if (!m_emitting && m_lives.Count == 0) m_playing = false;
        }
    }
}
