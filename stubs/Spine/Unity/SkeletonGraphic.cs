// Stand-in for Spine-Unity's SkeletonGraphic (not the Spine runtime): a UI graphic holding a Skeleton and an AnimationState built
// from its SkeletonDataAsset, advanced each frame by timeScale. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public float timeScale = 1f;

        [NonSerialized] Skeleton _skeleton;
        [NonSerialized] AnimationState _state;
        [NonSerialized] int _builtFor;
        [NonSerialized] SkeletonDataAsset _builtAsset;

        bool IsBuilt { get { return _builtFor == GetInstanceID() && ReferenceEquals(_builtAsset, skeletonDataAsset) && _skeleton != null; } }

        public Skeleton Skeleton { get { Initialize(false); return _skeleton; } }
        public AnimationState AnimationState { get { Initialize(false); return _state; } }
        // Null while no SkeletonDataAsset is assigned, as before initialization.
        public SkeletonData SkeletonData { get { return skeletonDataAsset == null ? null : Skeleton.Data; } }

        public void Initialize(bool overwrite)
        {
            if (!overwrite && IsBuilt) return;
            _builtFor = GetInstanceID();
            _builtAsset = skeletonDataAsset;
            SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData { Name = name };
            _skeleton = new Skeleton(data);
            _state = new AnimationState(skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(data));
        }

        internal override void EngineUpdate(float deltaTime)
        {
            base.EngineUpdate(deltaTime);
            Initialize(false);
            _state.Update(deltaTime * timeScale);
            _state.Apply(_skeleton);
        }
    }
}
