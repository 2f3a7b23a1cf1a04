// Stand-in for ProCamera2D's extensions (not ProCamera2D): ProCamera2DShake (shakes kept and timed, nothing moves),
// ProCamera2DForwardFocus and ProCamera2DNumericBoundaries (settings kept; ProCamera2D clamps to the boundaries).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [Serializable]
    public class ShakePreset
    {
        public string Name;
        public Vector3 Strength = new Vector3(10, 10, 0);
        public float Duration = .5f;
        public int Vibrato = 10;
        public float Randomness = .1f;
        public float Smoothness = .1f;
        public float InitialAngle = -1f;
        public Vector3 Rotation;
        public bool IgnoreTimeScale;
    }

    public class ProCamera2DShake : BasePC2D
    {
        static ProCamera2DShake _instance;

        public static ProCamera2DShake Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<ProCamera2DShake>();
                return _instance;
            }
        }

        public List<ShakePreset> ShakePresets = new List<ShakePreset>();

        readonly List<float> remaining = new List<float>();

        public bool IsShaking { get { return remaining.Count > 0; } }

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
        }

        public void Shake(float duration, Vector2 strength, int vibrato = 10, float randomness = .1f, float initialAngle = -1f,
            Vector3 rotation = default(Vector3), float smoothness = .1f, bool ignoreTimeScale = false)
        {
            // Only the duration is kept. Strength, vibrato and the other arguments are ignored,
            // while ProCamera2DShake uses them to shake the camera.
            remaining.Add(Mathf.Max(0f, duration));
        }

        public void ShakeUsingPreset(ShakePreset preset)
        {
            Shake(preset.Duration, preset.Strength, preset.Vibrato, preset.Randomness, preset.InitialAngle, preset.Rotation, preset.Smoothness, preset.IgnoreTimeScale);
        }

        public void ShakeUsingPreset(int presetIndex)
        {
            if (presetIndex < 0 || presetIndex >= ShakePresets.Count) { Debug.LogWarning("ProCamera2DShake: no shake preset at index " + presetIndex); return; }
            ShakeUsingPreset(ShakePresets[presetIndex]);
        }

        public void ShakeUsingPreset(string presetName)
        {
            for (int i = 0; i < ShakePresets.Count; i++)
                if (ShakePresets[i] != null && ShakePresets[i].Name == presetName) { ShakeUsingPreset(ShakePresets[i]); return; }
            Debug.LogWarning("ProCamera2DShake: could not find a shake preset with the name: " + presetName);
        }

        public void StopShaking() { remaining.Clear(); }

        internal override void EngineUpdate(float deltaTime)
        {
            for (int i = remaining.Count - 1; i >= 0; i--)
            {
                remaining[i] -= deltaTime;
                if (remaining[i] <= 0f) remaining.RemoveAt(i);
            }
        }
    }

    public class ProCamera2DForwardFocus : BasePC2D
    {
        public bool Progressive = true;
        public float SpeedMultiplier = 1f;
        public float TransitionSmoothness = .5f;
        public bool MaintainInfluenceOnStop = true;
        public float LeftFocus = .25f;
        public float RightFocus = .25f;
        public float TopFocus = .25f;
        public float BottomFocus = .25f;
    }

    public class ProCamera2DNumericBoundaries : BasePC2D
    {
        public bool UseTopBoundary, UseBottomBoundary, UseLeftBoundary, UseRightBoundary;
        public float TopBoundary = 10f, BottomBoundary = -10f, LeftBoundary = -10f, RightBoundary = 10f;

        // The boundaries being moved to; the stand-in moves them at once, so they are the boundaries themselves.
        public float TargetTopBoundary { get { return TopBoundary; } set { TopBoundary = value; } }
        public float TargetBottomBoundary { get { return BottomBoundary; } set { BottomBoundary = value; } }
        public float TargetLeftBoundary { get { return LeftBoundary; } set { LeftBoundary = value; } }
        public float TargetRightBoundary { get { return RightBoundary; } set { RightBoundary = value; } }
    }
}
