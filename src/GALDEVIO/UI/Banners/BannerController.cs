/*
 * Replays a banner's enabling animation from its start and, when a Spine animation name is set,
 * plays that animation once on track 0 of the skeleton graphic.
 */
using UnityEngine;
using Spine.Unity;

namespace GALDEVIO.UI.Banners
{
    public class BannerController : MonoBehaviour
    {
        [SerializeField]
        private string spineAnimName;

        private SkeletonGraphic coinAnim;
        private Animator bannerAnim;

        /// <summary>
        /// Both components are looked up once here, so the Animator must sit on this object and the
        /// SkeletonGraphic on it or a child.
        /// </summary>
        private void Awake()
        {
            bannerAnim = gameObject.GetComponent<Animator>();
            coinAnim = gameObject.GetComponentInChildren<SkeletonGraphic>();
        }

        public void EnableBanner()
        {
            bannerAnim.Play("EnablingAnim", 0, 0f);
            if(spineAnimName.Length != 0) coinAnim.AnimationState.SetAnimation(0, spineAnimName, false);
        }
    }
}
