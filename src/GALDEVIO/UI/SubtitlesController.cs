/*
 * Shows narrator subtitles. On a speech-start event it asks for the subtitles matching the speech
 * tag through a request event whose context the responder fills during the call, then plays each
 * line of the result in turn. For each line the text is set and the underlay is sized to the
 * text's preferred size plus the configured overlaps; the line appears after its delay and is
 * hidden after its length. The panel starts hidden.
 */
using System.Collections;
using System.Collections.Generic;
using GALDEVIO.Localization;
using CanvasGroupExtension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class SubtitlesController : MyBehaviour
    {
        [SerializeField] private float underlayExtraVerticalOverlap, underlayExtraHorizontalOverlap;
        [SerializeField] private TMP_Text subtitlesText;
        [SerializeField] private RectTransform subtitlesUnderlayImgRectTran;
        [SerializeField] private LayoutElement subtitlesUnderlayLayoutElement;

        private CanvasGroup currentCanvasGroup, subtitlesTextCanvasGroup;

        public override void Awake()
        {
            base.Awake();
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            subtitlesTextCanvasGroup = subtitlesText.gameObject.GetComponent<CanvasGroup>();
        }
        
        public override void Start()
        {
            base.Start();
            currentCanvasGroup.Disable();
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<OnNaratorSpeechStartEvent>(onNaratorSpeechStart);
        }

        private void onNaratorSpeechStart(EventContextBase context)
        {
            OnNaratorSpeechStartEventContext c = context as OnNaratorSpeechStartEventContext;
            // The model is read back from this same context right after Notify, so the responder
            // must fill it synchronously.
            ChapterSubtitlesRequestEventContext subsRequestContext = new ChapterSubtitlesRequestEventContext(this, c.SpeechTag);
            Notify<ChapterSubtitlesRequestEvent>(subsRequestContext);
            if (subsRequestContext.SubtitlesModel != null)
            {
                StartCoroutine(processSubtitles(subsRequestContext.SubtitlesModel));
            }
            else
            {
                Debug.LogError("There are no subtitles for that tag!");
            }
        }

        private IEnumerator processSubtitles(SubtitlesTextResources.SubtitlesModel subtitlesModel)
        {
            int i = 0;
            // Lines run one after another, so a line's Delay counts from when the previous line
            // was hidden. For example, Delay 1 and Length 3 show the line from about 1 s to 4 s
            // after the previous one ends.
            for (i = 0; i < subtitlesModel.SubtitleTexts.Length; i++)
            {
                yield return setupSubtitleLayout(subtitlesModel.SubtitleTexts[i].Text);
                yield return showSubtitle(subtitlesModel.SubtitleTexts[i].Delay);
                yield return waitForSubtitlesEnd(subtitlesModel.SubtitleTexts[i].Length);
            }
        }

        private IEnumerator setupSubtitleLayout(string subtitleText)
        {
            subtitlesText.text = subtitleText;
            // Waiting until the end of the frame lets the new text's layout update before its
            // preferred size is read.
            yield return new WaitForEndOfFrame();
            float height = LayoutUtility.GetPreferredHeight(subtitlesText.rectTransform);
            float width = LayoutUtility.GetPreferredWidth(subtitlesText.rectTransform);
            // For example, text with a preferred size of 400x60 and horizontal and vertical
            // overlaps of 20 and 10 gives an underlay of 420x70.
            Vector2 size = new Vector2(width + underlayExtraHorizontalOverlap, height + underlayExtraVerticalOverlap);
            subtitlesUnderlayImgRectTran.sizeDelta = size;
            subtitlesUnderlayLayoutElement.preferredWidth = size.x;
            subtitlesUnderlayLayoutElement.preferredHeight = size.y;
        }

        private IEnumerator showSubtitle(float delay)
        {
            float currentTimer = 0;
            // The timer adds scaled Time.deltaTime, so a delay of zero or less shows the line
            // without waiting.
            while (delay > currentTimer)
            {
                yield return new WaitForEndOfFrame();
                currentTimer += Time.deltaTime;
            }
            currentCanvasGroup.Enable();
            subtitlesTextCanvasGroup.Enable();
        }

        private IEnumerator waitForSubtitlesEnd(float length)
        {
            float currentTimer = 0;
            while (length > currentTimer)
            {
                yield return new WaitForEndOfFrame();
                currentTimer += Time.deltaTime;
            }
            // The whole panel is hidden after each line, so it stays hidden during the next line's
            // delay.
            currentCanvasGroup.Disable();
            subtitlesTextCanvasGroup.Disable();
        }
    }
}
