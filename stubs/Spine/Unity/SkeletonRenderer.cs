// Stand-in for Spine-Unity's SkeletonDataAsset, SkeletonRenderer and SkeletonAnimation (not the Spine runtime): they build a
// Skeleton and AnimationState from the asset's declared data; SkeletonAnimation advances its state each frame. Nothing is drawn.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        [NonSerialized] SkeletonData skeletonData;
        [NonSerialized] AnimationStateData stateData;

        // The data the host or tests fill through SkeletonData.AddAnimation/AddSlot/AddSkin/...; created empty on first use.
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null) skeletonData = new SkeletonData { Name = name };
            return skeletonData;
        }

        public AnimationStateData GetAnimationStateData()
        {
            if (stateData == null) stateData = new AnimationStateData(GetSkeletonData(true));
            return stateData;
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;

        [NonSerialized] Skeleton _skeleton;
        // Instance id and asset the runtime objects were built for; a copied component (new id) or a new asset rebuilds them.
        [NonSerialized] int _builtFor;
        [NonSerialized] SkeletonDataAsset _builtAsset;

        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
        internal bool IsBuilt { get { return _builtFor == GetInstanceID() && ReferenceEquals(_builtAsset, skeletonDataAsset) && _skeleton != null; } }

        public Skeleton skeleton
        {
            get { Initialize(false); return _skeleton; }
            set { Initialize(false); _skeleton = value; }
        }
        public Skeleton Skeleton { get { return skeleton; } }

        public virtual void Initialize(bool overwrite)
        {
            if (!overwrite && IsBuilt) return;
            _builtFor = GetInstanceID();
            _builtAsset = skeletonDataAsset;
            SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData { Name = name };
            _skeleton = new Skeleton(data);
            OnBuilt(data);
        }

        internal virtual void OnBuilt(SkeletonData data) { }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        [SerializeField] [SpineAnimation] string _animationName;
        public bool loop;
        public float timeScale = 1f;

        [NonSerialized] AnimationState _state;

        public AnimationState state { get { Initialize(false); return _state; } }
        public AnimationState AnimationState { get { return state; } }

        // Track 0's animation; setting it plays the animation on track 0 with `loop`, or clears the track for an empty name.
        public string AnimationName
        {
            get
            {
                if (!IsBuilt) return _animationName;
                TrackEntry entry = _state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
            set
            {
                _animationName = value;
                if (!IsBuilt) return;
                TrackEntry entry = _state.GetCurrent(0);
                if (entry != null && entry.Loop == loop && entry.Animation.Name == value) return;
                if (string.IsNullOrEmpty(value)) _state.ClearTrack(0);
                else _state.SetAnimation(0, value, loop);
            }
        }

        internal override void OnBuilt(SkeletonData data)
        {
            _state = new AnimationState(skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(data));
            if (!string.IsNullOrEmpty(_animationName)) _state.SetAnimation(0, _animationName, loop);
        }

        internal override void EngineUpdate(float deltaTime)
        {
            Initialize(false);
            _state.Update(deltaTime * timeScale);
            _state.Apply(skeleton);
        }
    }
}
