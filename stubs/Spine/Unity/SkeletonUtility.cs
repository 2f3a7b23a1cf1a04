// Stand-in for Spine-Unity's SkeletonUtility and SkeletonUtilityBone (not the Spine runtime): the utility finds the skeleton
// component on its object; bones keep their mode and flags. No bone is driven.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonUtility : MonoBehaviour
    {
        SkeletonRenderer _renderer;
        public Transform boneRoot;

        public SkeletonRenderer skeletonRenderer
        {
            get { if (_renderer == null) _renderer = GetComponent<SkeletonRenderer>(); return _renderer; }
            set { _renderer = value; }
        }

        public SkeletonAnimation skeletonAnimation
        {
            get { return skeletonRenderer as SkeletonAnimation; }
            set { _renderer = value; }
        }

        public Skeleton Skeleton { get { return skeletonRenderer == null ? null : skeletonRenderer.Skeleton; } }
    }

    public class SkeletonUtilityBone : MonoBehaviour
    {
        public enum Mode { Follow, Override }

        public string boneName;
        public Transform parentReference;
        public Mode mode;
        public bool position = true, rotation = true, scale;
        public bool zPosition = true;
        public float overrideAlpha = 1f;
        public SkeletonUtility hierarchy;
        [NonSerialized] public Bone bone;
    }
}
