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
        public string initialSkinName = "default";
        public bool initialFlipX, initialFlipY;
        [SpineAnimation] public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;

        [NonSerialized] Skeleton _skeleton;
        [NonSerialized] AnimationState _state;
        [NonSerialized] int _builtFor;
        [NonSerialized] SkeletonDataAsset _builtAsset;

        bool IsBuilt { get { return _builtFor == GetInstanceID() && ReferenceEquals(_builtAsset, skeletonDataAsset) && _skeleton != null; } }

        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
        public bool IsValid { get { return IsBuilt; } }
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
            _skeleton = new Skeleton(data) { ScaleX = initialFlipX ? -1f : 1f, ScaleY = initialFlipY ? -1f : 1f };
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") _skeleton.SetSkin(initialSkinName);
            _state = new AnimationState(skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(data));
            if (!string.IsNullOrEmpty(startingAnimation)) _state.SetAnimation(0, startingAnimation, startingLoop);
        }

        public void Clear()
        {
            _builtFor = 0;
            _skeleton = null;
            _state = null;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            base.EngineUpdate(deltaTime);
            if (freeze) return;
            Initialize(false);
            _state.Update(deltaTime * timeScale);
            _state.Apply(_skeleton);
        }
    }
}
