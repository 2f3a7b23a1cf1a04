// Stand-in for ProCamera2D's ProCamera2DCinematics and ProCamera2DTransitionsFX (not ProCamera2D): a cinematic holds the camera on
// each target for its ease-in and hold durations, then EndDuration, and ends by itself; a transition covers (exit) or uncovers
// (enter) the screen over its duration. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [Serializable]
    public class CinematicTarget
    {
        public Transform TargetTransform;
        public float EaseInDuration = 1f;
        public float HoldDuration = 1f;
    }

    public class ProCamera2DCinematics : BasePC2D, IPositionOverrider, ISizeOverrider
    {
        public List<CinematicTarget> CinematicTargets = new List<CinematicTarget>();
        public float EndDuration = 1f;

        int index;
        float time;
        ProCamera2D playingOn;

        public bool IsPlaying { get; private set; }
        public int POOrder { get; set; } = 1000;
        public int SOOrder { get; set; } = 3000;

        public void Play()
        {
            if (IsPlaying) return;
            IsPlaying = true;
            index = 0;
            time = 0f;
            playingOn = Cam;
            if (playingOn != null)
            {
                playingOn.AddPositionOverrider(this);
                playingOn.AddSizeOverrider(this);
            }
        }

        // Skips the remaining targets; the cinematic ends after EndDuration.
        public void Stop()
        {
            if (!IsPlaying || index >= CinematicTargets.Count) return;
            index = CinematicTargets.Count;
            time = 0f;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (!IsPlaying) return;
            time += deltaTime;
            while (index < CinematicTargets.Count)
            {
                CinematicTarget t = CinematicTargets[index];
                if (time < t.EaseInDuration + t.HoldDuration) return;
                time -= t.EaseInDuration + t.HoldDuration;
                index++;
            }
            if (time < EndDuration) return;
            IsPlaying = false;
            if (playingOn != null)
            {
                playingOn.RemovePositionOverrider(this);
                playingOn.RemoveSizeOverrider(this);
            }
        }

        public Vector3 OverridePosition(float deltaTime, Vector3 originalPosition)
        {
            if (!IsPlaying || index >= CinematicTargets.Count || CinematicTargets[index].TargetTransform == null) return originalPosition;
            // The camera is put on the target at once, without the ease that ProCamera2DCinematics
            // applies over EaseInDuration.
            Vector3 p = CinematicTargets[index].TargetTransform.position;
            return new Vector3(p.x, p.y, originalPosition.z);
        }

        public float OverrideSize(float deltaTime, float originalSize) { return originalSize; }
    }

    public class ProCamera2DTransitionsFX : BasePC2D
    {
        static ProCamera2DTransitionsFX _instance;

        public static ProCamera2DTransitionsFX Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<ProCamera2DTransitionsFX>();
                return _instance;
            }
        }

        public float DurationEnter = .5f;
        public float DurationExit = .5f;

        bool running, entering;
        float time;

        // 1 while the screen is covered (after an exit), 0 when the scene shows (after an enter).
        public float Step { get; private set; }
        public bool IsTransitioning { get { return running; } }

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
        }

        public void TransitionEnter() { Begin(true); }
        public void TransitionExit() { Begin(false); }

        void Begin(bool enter)
        {
            running = true;
            entering = enter;
            time = 0f;
            Advance(0f);
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (running) Advance(deltaTime);
        }

        void Advance(float deltaTime)
        {
            time += deltaTime;
            float duration = entering ? DurationEnter : DurationExit;
            float k = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
            Step = entering ? 1f - k : k;
            if (k >= 1f) running = false;
        }
    }
}
