// Stand-in for Spine-Unity's SkeletonUtility and SkeletonUtilityBone (not the Spine runtime): the utility finds the skeleton
// component on its object; bones keep their mode and flags. No bone is driven.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonUtility : MonoBehaviour
    {
        SkeletonRenderer _renderer;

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
    }

    public class SkeletonUtilityBone : MonoBehaviour
    {
        public enum Mode { Follow, Override }

        public Mode mode;
        public bool position = true;
    }
}
