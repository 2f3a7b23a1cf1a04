// Stand-in for Chronos' Timeline and RigidbodyTimeline2D (not Chronos): an object's own time, scaled by its clock chain.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Chronos
{
    public enum TimelineMode { Local, Global }

    public class Timeline : MonoBehaviour
    {
        public TimelineMode mode = TimelineMode.Global;
        public string globalClockKey = "Root";

        [NonSerialized] float localTime;
        [NonSerialized] List<KeyValuePair<float, Action>> occurrences;
        [NonSerialized] RigidbodyTimeline2D body2D;

        // Local mode observes the LocalClock on this object; Global mode the global clock named globalClockKey.
        // With no such clock the timeline runs at scale 1.
        public Clock clock
        {
            get
            {
                if (mode == TimelineMode.Local) return GetComponent<LocalClock>();
                return Timekeeper.FindClock(globalClockKey);
            }
        }

        public float timeScale { get { Clock c = clock; return c != null ? c.timeScale : 1f; } }
        public float deltaTime => Time.deltaTime * timeScale;
        public float fixedDeltaTime => Time.fixedDeltaTime * timeScale;
        // Seconds of this timeline's own (scaled) time since it started.
        public float time => localTime;

        public RigidbodyTimeline2D rigidbody2D
        {
            get
            {
                if (body2D == null || body2D.body == null) CacheComponents();
                return body2D;
            }
        }

        public void CacheComponents()
        {
            Rigidbody2D rb = GetComponent<Rigidbody2D>();
            if (rb == null) body2D = null;
            else if (body2D == null || body2D.body != rb) body2D = new RigidbodyTimeline2D(this, rb);
        }

        // Yield instruction that waits `seconds` of this timeline's time.
        public IEnumerator WaitForSeconds(float seconds)
        {
            float end = localTime + seconds;
            while (localTime < end) yield return null;
        }

        // Runs `action` once this timeline's time reaches `time`.
        public void Schedule(float time, Action action)
        {
            if (action == null) return;
            if (occurrences == null) occurrences = new List<KeyValuePair<float, Action>>();
            int i = occurrences.Count;
            while (i > 0 && occurrences[i - 1].Key > time) i--;
            occurrences.Insert(i, new KeyValuePair<float, Action>(time, action));
        }

        // Applies a clock change to the body before the physics step moves it.
        void FixedUpdate()
        {
            if (body2D != null) body2D.Sync();
        }

        internal override void EngineUpdate(float deltaTime)
        {
            localTime += deltaTime * timeScale;
            if (body2D == null || body2D.body == null) CacheComponents();
            if (body2D != null) body2D.Sync();
            while (occurrences != null && occurrences.Count > 0 && occurrences[0].Key <= localTime)
            {
                Action a = occurrences[0].Value;
                occurrences.RemoveAt(0);
                a();
                if (this == null) return;
            }
        }
    }

    // Presents the body's motion in timeline time: reads and writes are unscaled, the body itself moves at
    // timeScale x velocity with gravity scaled by timeScale^2; at scale 0 the body is frozen (kinematic, still).
    public class RigidbodyTimeline2D
    {
        readonly Timeline timeline;
        internal readonly Rigidbody2D body;
        float appliedScale = 1f;
        Vector2 frozenVelocity;
        bool frozenKinematic;
        float baseGravityScale;
        readonly List<Vector2> pendingImpulses = new List<Vector2>();

        internal RigidbodyTimeline2D(Timeline timeline, Rigidbody2D body)
        {
            this.timeline = timeline;
            this.body = body;
            Sync();
        }

        internal void Sync()
        {
            if (body == null) return;
            float s = timeline.timeScale;
            if (s == appliedScale) return;
            if (appliedScale == 0f)
            {
                body.isKinematic = frozenKinematic;
                body.velocity = frozenVelocity * s;
                body.gravityScale = baseGravityScale * s * s;
                foreach (Vector2 impulse in pendingImpulses) body.AddForce(impulse * s, ForceMode2D.Impulse);
                pendingImpulses.Clear();
            }
            else if (s == 0f)
            {
                frozenVelocity = body.velocity / appliedScale;
                frozenKinematic = body.isKinematic;
                baseGravityScale = body.gravityScale / (appliedScale * appliedScale);
                body.velocity = Vector2.zero;
                body.isKinematic = true;
            }
            else
            {
                float r = s / appliedScale;
                body.velocity = body.velocity * r;
                body.gravityScale = body.gravityScale * r * r;
            }
            appliedScale = s;
        }

        public Vector2 velocity
        {
            get { Sync(); return appliedScale == 0f ? frozenVelocity : body.velocity / appliedScale; }
            set { Sync(); if (appliedScale == 0f) frozenVelocity = value; else body.velocity = value * appliedScale; }
        }

        public bool isKinematic
        {
            get { Sync(); return appliedScale == 0f ? frozenKinematic : body.isKinematic; }
            set { Sync(); if (appliedScale == 0f) frozenKinematic = value; else body.isKinematic = value; }
        }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            Sync();
            float s = appliedScale;
            if (s == 0f)
            {
                // No time passes at scale 0: a continuous force does nothing, an impulse waits for the clock to run.
                if (mode == ForceMode2D.Impulse) pendingImpulses.Add(force);
                return;
            }
            body.AddForce(force * (mode == ForceMode2D.Force ? s * s : s), mode);
        }
    }
}
