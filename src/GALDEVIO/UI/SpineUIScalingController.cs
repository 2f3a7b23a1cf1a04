/*
 * Fits a Spine SkeletonGraphic to its parent RectTransform. It stretches this rect to the parent
 * and scales it by the ratio of the parent rect to the skeleton data's size. The layout is
 * recomputed on Start, on inspector edits, and whenever the rect's dimensions change. With
 * preserveAspect, the smaller ratio is used for both axes, so the skeleton fits inside the parent
 * without distortion.
 */
using UnityEngine;
using Spine.Unity;

namespace GALDEVIO.UI
{
    public class SpineUIScalingController : MonoBehaviour
    {
        [SerializeField] private bool preserveAspect;

        private RectTransform parentTran;
        private SkeletonGraphic skeletonGraphic;

        /// <summary>
        /// Height uses y scale and Width uses x scale. With
        /// preserveAspect on, the two scales are equal.
        /// </summary>
        public float Height { get => skeletonGraphic.SkeletonData.Height * transform.localScale.y; }
        public float Width { get => skeletonGraphic.SkeletonData.Width * transform.localScale.x; }

        private void Awake()
        {
            skeletonGraphic = gameObject.GetComponent<SkeletonGraphic>();
            parentTran = transform.parent.GetComponent<RectTransform>();
        }

        private void Start()
        {
            updateLayout();
        }

        private void OnValidate()
        {
            updateLayout();
        }

        private void OnRectTransformDimensionsChange()
        {
            updateLayout();
        }

        private void updateLayout()
        {
            // These lazy lookups let updateLayout work when OnValidate runs in the editor before
            // Awake has cached the components.
            if (parentTran == null)
                parentTran = transform.parent.GetComponent<RectTransform>();

            if (skeletonGraphic == null)
                skeletonGraphic = gameObject.GetComponent<SkeletonGraphic>();

            // Without skeleton data, the layout is left as it is.
            if (skeletonGraphic.SkeletonData != null)
            {
                Rect parentRect = parentTran.rect;
                // For example, a 400 x 300 parent and a 200 x 100 skeleton give xScale 2 and
                // yScale 3.
                float xScale = parentRect.width / skeletonGraphic.SkeletonData.Width;
                float yScale = parentRect.height / skeletonGraphic.SkeletonData.Height;

                RectTransform currRectTran = transform as RectTransform;
                // Zero offsets make this rect match its anchors exactly, and the scale then does
                // all the sizing.
                currRectTran.offsetMax = Vector2.zero;
                currRectTran.offsetMin = Vector2.zero;

                if (preserveAspect)
                    internalPreserveAspect(xScale, yScale);
                else
                    transform.localScale = new Vector2(xScale, yScale);
            }
        }

        /// <summary>
        /// Uses the smaller ratio: with 2 and 3, both axes use 2, so a 200 x 100 skeleton becomes
        /// 400 x 200 and fits inside the 400 x 300 parent.
        /// </summary>
        private void internalPreserveAspect(float xScale, float yScale)
        {
            if (xScale < yScale)
                transform.localScale = new Vector2(xScale, xScale);
            else
                transform.localScale = new Vector2(yScale, yScale);
        }
    }
}
