/*
 * Shows a collectible's title, subtitle and description in a scrolling text area driven by a child
 * Slider. When the sibling DetailsSubscreenController raises its enable event, the texts are
 * filled and the slider is reset to zero. One frame later the content height is compared with the
 * viewport height to set the slider's range, or to hide the slider. Vertical key presses step the
 * slider value, and every slider change sets the text content's anchored Y position to that value,
 * so the slider holds the scroll offset.
 */
using static GALDEVIO.Localization.MementoTextResources;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.Memento.Details
{
    public class DetailsSubscreenScrollingController : MonoBehaviour
    {
        #region Fields, Properties
        // Inspector
        [SerializeField] private float scrollStepValue;

        [SerializeField] private TMP_Text collectibleTitleText;
        [SerializeField] private TMP_Text collectibleSubtitleText;
        [SerializeField] private TMP_Text collectibleDescriptionText;

        [SerializeField] private RectTransform textViewportRectTran;
        [SerializeField] private RectTransform viewportTextContentRectTran;

        // Components
        private Slider slider;
        private DetailsSubscreenController screenController;
        #endregion

        #region Unity API
        private void Awake()
        {
            slider = gameObject.GetComponentInChildren<Slider>();
            screenController = gameObject.GetComponent<DetailsSubscreenController>();
        }

        private void Start()
        {
            screenController.OnScreenEnabled += onScreenEnable;
            screenController.OnVerticalInput += onVerticalInput;
            slider.onValueChanged.AddListener(onScrollValueChanged);
        }
        #endregion

        #region Event Callbacks
        private void onScreenEnable(MementoTextResource textResource)
        {
            collectibleTitleText.text = textResource.MementoTitleText;
            collectibleSubtitleText.text = textResource.MementoSubtitleText;
            collectibleDescriptionText.text = textResource.MementoDescriptionText;
            // Resetting before the range is recomputed returns the content to the top for the
            // newly shown text.
            slider.value = 0.0f;

            StartCoroutine(internalScrollInit());
        }

        private void onVerticalInput(InputEventContext context)
        {
            if(context.KeyDown)
            {
                // A negative axis value scrolls down; any value not below zero, including 0,
                // scrolls up.
                if(context.FloatValue < 0.0f)
                {
                    scrollDownwards();
                }
                else
                {
                    scrollUpwards();
                }
            }
        }
        
        private void onScrollValueChanged(float scrollValue)
        {
            // The slider value becomes the content's Y offset directly, so raising the value moves
            // the content up and reveals lower text.
            viewportTextContentRectTran.anchoredPosition = new UnityEngine.Vector2(0.0f, scrollValue);
        }
        #endregion

        #region Class API
        private IEnumerator internalScrollInit()
        {
            // Waits a frame before measuring, so the heights below are read after the new texts
            // were assigned and a frame has passed.
            yield return null;

            // Example: content 900 high in a 600 viewport gives diff 300, so the slider ranges 0
            // to 300; content shorter than the viewport gives a negative diff and hides the
            // slider.
            float diff = viewportTextContentRectTran.rect.height - textViewportRectTran.rect.height;
            if(diff < 0.0f)
            {
                slider.gameObject.SetActive(false);
                slider.maxValue = 0.0f;
            }
            else
            {
                slider.gameObject.SetActive(true);
                slider.maxValue = diff;
            }
        }

        private void scrollUpwards()
        {
            // Slider.value clamps to the slider's min and max, so stepping past 0 or maxValue
            // stops at the edge.
            slider.value -= scrollStepValue;
        }

        private void scrollDownwards()
        {
            slider.value += scrollStepValue;
        }
        #endregion
    }
}
