// Stand-in for ProCamera2D's core (not ProCamera2D): ProCamera2D, CameraTarget, BasePC2D and the overrider interfaces. Each frame the
// camera's transform moves (without smoothing) to its targets' influence-weighted mid-point plus OverallOffset, then through the
// position overriders, and is kept inside the numeric boundaries.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public interface IPositionOverrider
    {
        int POOrder { get; set; }
        Vector3 OverridePosition(float deltaTime, Vector3 originalPosition);
    }

    public interface ISizeOverrider
    {
        int SOOrder { get; set; }
        float OverrideSize(float deltaTime, float originalSize);
    }

    [Serializable]
    public class CameraTarget
    {
        public Transform TargetTransform;
        public float TargetInfluenceH = 1f;
        public float TargetInfluenceV = 1f;
        public Vector2 TargetOffset;

        public float TargetInfluence { set { TargetInfluenceH = value; TargetInfluenceV = value; } }
        public Vector3 TargetPosition
        {
            get { Vector3 p = TargetTransform.position; return new Vector3(p.x + TargetOffset.x, p.y + TargetOffset.y, p.z); }
        }
    }

    public class BasePC2D : MonoBehaviour
    {
        public ProCamera2D ProCamera2D;

        protected virtual void Awake()
        {
            if (ProCamera2D == null) ProCamera2D = ProCamera2D.Instance;
        }

        // The assigned camera, else the scene's.
        internal ProCamera2D Cam { get { return ProCamera2D != null ? ProCamera2D : ProCamera2D.Instance; } }
    }

    public class ProCamera2D : MonoBehaviour
    {
        static ProCamera2D _instance;

        public static ProCamera2D Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<ProCamera2D>();
                return _instance;
            }
        }

        public List<CameraTarget> CameraTargets = new List<CameraTarget>();
        public bool FollowHorizontal = true;
        public bool FollowVertical = true;
        public float HorizontalFollowSmoothness = .15f;
        public float VerticalFollowSmoothness = .15f;
        public Vector2 OverallOffset;
        public Camera GameCamera;

        readonly List<IPositionOverrider> positionOverriders = new List<IPositionOverrider>();
        readonly List<ISizeOverrider> sizeOverriders = new List<ISizeOverrider>();

        void Awake()
        {
            _instance = this;
            if (GameCamera == null) GameCamera = GetComponent<Camera>();
        }

        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f, Vector2 targetOffset = default(Vector2))
        {
            // The duration argument is ignored and the target gets full influence at once, whereas
            // ProCamera2D ramps a new target's influence up over that duration.
            var target = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = targetInfluenceH, TargetInfluenceV = targetInfluenceV, TargetOffset = targetOffset };
            CameraTargets.Add(target);
            return target;
        }

        public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
        {
            // The target is removed at once and duration is ignored, whereas ProCamera2D fades its
            // influence to zero over that duration.
            for (int i = 0; i < CameraTargets.Count; i++)
                if (CameraTargets[i].TargetTransform == targetTransform) { CameraTargets.RemoveAt(i); return; }
        }

        public void AddPositionOverrider(IPositionOverrider overrider)
        {
            if (overrider != null && !positionOverriders.Contains(overrider)) positionOverriders.Add(overrider);
        }

        public void RemovePositionOverrider(IPositionOverrider overrider) { positionOverriders.Remove(overrider); }

        public void AddSizeOverrider(ISizeOverrider overrider)
        {
            if (overrider != null && !sizeOverriders.Contains(overrider)) sizeOverriders.Add(overrider);
        }

        public void RemoveSizeOverrider(ISizeOverrider overrider) { sizeOverriders.Remove(overrider); }

        // Influence-weighted mid-point of the live targets, per axis; false on an axis with no influence.
        internal bool TargetsMidPoint(out Vector2 mid, out bool hasX, out bool hasY)
        {
            float sx = 0f, sy = 0f, wx = 0f, wy = 0f;
            for (int i = 0; i < CameraTargets.Count; i++)
            {
                CameraTarget t = CameraTargets[i];
                if (t == null || t.TargetTransform == null) continue;
                Vector3 p = t.TargetPosition;
                sx += p.x * t.TargetInfluenceH; wx += t.TargetInfluenceH;
                sy += p.y * t.TargetInfluenceV; wy += t.TargetInfluenceV;
            }
            hasX = wx > 0f;
            hasY = wy > 0f;
            mid = new Vector2(hasX ? sx / wx : 0f, hasY ? sy / wy : 0f);
            return hasX || hasY;
        }

        internal override void EngineUpdate(float deltaTime) { Move(deltaTime); }

        void Move(float deltaTime)
        {
            Vector3 pos = transform.position;
            Vector2 mid;
            bool hasX, hasY;
            if (TargetsMidPoint(out mid, out hasX, out hasY))
            {
                if (FollowHorizontal && hasX) pos.x = mid.x + OverallOffset.x;
                if (FollowVertical && hasY) pos.y = mid.y + OverallOffset.y;
            }
            if (positionOverriders.Count > 0)
            {
                positionOverriders.Sort((a, b) => a.POOrder.CompareTo(b.POOrder));
                foreach (IPositionOverrider o in positionOverriders.ToArray()) pos = o.OverridePosition(deltaTime, pos);
            }
            if (GameCamera != null && sizeOverriders.Count > 0)
            {
                sizeOverriders.Sort((a, b) => a.SOOrder.CompareTo(b.SOOrder));
                float size = GameCamera.orthographicSize;
                foreach (ISizeOverrider o in sizeOverriders.ToArray()) size = o.OverrideSize(deltaTime, size);
                GameCamera.orthographicSize = size;
            }
            var bounds = GetComponent<ProCamera2DNumericBoundaries>();
            if (bounds != null && bounds.enabled)
            {
                float hh = GameCamera != null ? GameCamera.orthographicSize : 0f;
                float hw = GameCamera != null ? hh * GameCamera.aspect : 0f;
                pos.x = Clamp(pos.x, hw, bounds.UseLeftBoundary, bounds.LeftBoundary, bounds.UseRightBoundary, bounds.RightBoundary);
                pos.y = Clamp(pos.y, hh, bounds.UseBottomBoundary, bounds.BottomBoundary, bounds.UseTopBoundary, bounds.TopBoundary);
            }
            transform.position = pos;
        }

        static float Clamp(float v, float half, bool useMin, float min, bool useMax, float max)
        {
            if (useMin && useMax && max - min < 2f * half) return (min + max) * .5f;
            if (useMin && v - half < min) v = min + half;
            if (useMax && v + half > max) v = max - half;
            return v;
        }
    }
}
