/*
 * Runs one pooled speech bubble. ShowSpeechBubble sizes the underlay to fit the text, places the
 * bubble and plays its enabling animation. A coroutine then fades the text in character by
 * character once the "BubbleEnabled" state is reached. When the text is complete, a second
 * coroutine keeps the bubble up for the given time, plays the disabling animation, waits for
 * "DisabledBubble" and raises OnSpeechBubbleDisabled. While either coroutine is pending, the
 * bubble counts as used and is rescaled each frame to follow the main camera's orthographic size.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class InGameSpeechBubbleController : MonoBehaviour
    {
        /// <summary>
        /// Orthographic size at which the bubble keeps a scale of 1.
        /// </summary>
        private const float REFERENCE_CAM_ORTO_SIZE = 5f;

        /// <summary>
        /// Raised once per shown bubble, after the disabling animation has reached its final state.
        /// </summary>
        public Action<InGameSpeechBubbleController> OnSpeechBubbleDisabled;

        [SerializeField]
        private AnimationCurve textDisplayingAnimCurve;

        [SerializeField, Range(1, 15)]
        private float fadeStep;

        [SerializeField]
        private float bubbleEnabledTime;

        [SerializeField]
        private int charactersDisplayedAtOnce;

        [SerializeField]
        private string tempText;

        [SerializeField]
        private Image underlayImg;

        [SerializeField]
        private TMPro.TMP_Text bubbleText;

        private float defaultWidth;
        private float defaultHeight;
        private float widthStep;
        private float heightStep;

        private CanvasGroup currentCanvasGroup;

        private Animator bubbleAnim;

        private Coroutine bubbleEnabledCoroutine;

        private Camera mainCam;

        /// <summary>
        /// True from ShowSpeechBubble until the disabled callback. The handle passes from the text
        /// coroutine to the timing coroutine and is cleared only at the end.
        /// </summary>
        public bool IsBubbleUsed
        {
            get { return bubbleEnabledCoroutine != null; }
        }

        private void Awake()
        {
            defaultWidth = underlayImg.sprite.rect.width;
            defaultHeight = underlayImg.sprite.rect.height;

            // The growth step is the sprite's size minus both borders, i.e. its stretchable
            // center.
            widthStep = defaultWidth - underlayImg.sprite.border.x * 2;
            heightStep = defaultHeight - underlayImg.sprite.border.y * 2;

            currentCanvasGroup = gameObject.GetComponentInChildren<CanvasGroup>();
            bubbleAnim = gameObject.GetComponentInChildren<Animator>();
            mainCam = Camera.main;
        }

        private void Update()
        {
            if (IsBubbleUsed)
            {
                normalizeBubbleSizeAccordingToCam();
            }
        }

        private void normalizeBubbleSizeAccordingToCam()
        {
            // An orthographic size of 10 gives scale 2, keeping the bubble at the same on-screen
            // size as the camera zooms.
            float normalizationValue = mainCam.orthographicSize / REFERENCE_CAM_ORTO_SIZE;
            transform.localScale = Vector3.one * normalizationValue;
        }

        public void ShowSpeechBubble(Vector3 atPosition, string bubbleText, float enabledTime)
        {
            bubbleEnabledTime = enabledTime;
            // The full text is set first so rescaleSpeechBubble can measure its preferred height;
            // displayingText clears it afterwards.
            this.bubbleText.text = bubbleText;
            rescaleSpeechBubble();

            transform.position = atPosition;
            bubbleAnim.Play("EnablingBubble", 0, 0f);

            bubbleEnabledCoroutine = StartCoroutine(displayingText(bubbleText));
        }

        /// <summary>
        /// Adds up frame time until bubbleEnabledTime has passed, then waits on the animator before
        /// freeing the bubble.
        /// </summary>
        private IEnumerator bubbleEnabledTiming()
        {
            float currentTimeElapsed = 0f;
            while(currentTimeElapsed < bubbleEnabledTime)
            {
                currentTimeElapsed += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            bubbleAnim.Play("DisablingBubble", 0, 0f);
            while(!bubbleAnim.GetCurrentAnimatorStateInfo(0).IsName("DisabledBubble"))
            {
                yield return new WaitForEndOfFrame();
            }

            bubbleEnabledCoroutine = null;

            OnSpeechBubbleDisabled?.Invoke(this);
        }

        private IEnumerator displayingText(string text)
        {
            // The text stays empty until the enabling animation reaches its settled state.
            bubbleText.text = string.Empty;
            while(!bubbleAnim.GetCurrentAnimatorStateInfo(0).IsName("BubbleEnabled"))
            {
                yield return new WaitForEndOfFrame();
            }


            // The reveal window starts on the first two characters, or on one for single-character
            // text. Empty text gives -1, so the loop below is skipped.
            int currentLastID = Mathf.Min(1, text.Length - 1);
            int currentLastFullyShownID = -1;
            float[] characterAlphas = new float[text.Length];


            StringBuilder currentFullyShownCharacters = new StringBuilder(text.Length);
            StringBuilder currentlyLerpedCharacters = new StringBuilder();
            Color tempColor = bubbleText.color;

            // Each frame adds an alpha step to every character between the last fully shown one
            // and the window end. Characters that pass 1 join the plain prefix; the rest are
            // written with per-character color tags.
            while (currentLastFullyShownID != text.Length - 1)
            {
                // The step follows the curve at the window's progress through the text, scaled by
                // fadeStep and frame time.
                float step = textDisplayingAnimCurve.Evaluate((float)currentLastID / text.Length) * fadeStep * Time.deltaTime;
                for(int i = currentLastFullyShownID + 1; i <= currentLastID; i++)
                {
                    characterAlphas[i] += step; 

                    // Earlier characters have been stepped for at least as many frames, so they
                    // pass 1 first and the index can simply be incremented.
                    if(characterAlphas[i] > 1f)
                    {
                        currentLastFullyShownID++;
                        currentFullyShownCharacters.Append(text[i]);
                    }
                    else
                    {
                        tempColor.a = Mathf.Clamp01(characterAlphas[i]);

                        currentlyLerpedCharacters.Append($"<color={toRGBHex(tempColor)}>");
                        currentlyLerpedCharacters.Append(text[i]);
                        currentlyLerpedCharacters.Append("</color>");
                    }
                }
                
                // Once the window's last character passes 0.3 alpha, the window grows. Alpha 0.33
                // with charactersDisplayedAtOnce 2 gives round(2.2) = 2 more characters, clamped
                // to the final index.
                if(characterAlphas[currentLastID] > 0.3f)
                {
                    int charactersStep = Mathf.RoundToInt(characterAlphas[currentLastID] / 0.3f * charactersDisplayedAtOnce);
                    if (currentLastID < text.Length - charactersStep)
                    {
                        currentLastID += charactersStep;
                    }
                    else
                    {
                        currentLastID = text.Length - 1;
                    }
                }

                bubbleText.text = $"{currentFullyShownCharacters}{currentlyLerpedCharacters}";

                // Tagged characters are rebuilt every frame, so the builder is emptied here.
                currentlyLerpedCharacters.Remove(0, currentlyLerpedCharacters.Length);

                yield return new WaitForEndOfFrame();
            }

            // The plain text replaces the tagged version once every character is opaque.
            bubbleText.text = text;

            bubbleEnabledCoroutine = StartCoroutine(bubbleEnabledTiming());
        }

        /// <summary>
        /// Resets the underlay to the sprite size, then grows it by one center step at a time,
        /// alternating width and height with width first: (1,0), (1,1), (2,1) and so on. It stops
        /// once the text's rect is at least as tall as its preferred height.
        /// </summary>
        private void rescaleSpeechBubble()
        {
            int xMultiplier = 0;
            int yMultiplier = 0;

            underlayImg.rectTransform.sizeDelta = new Vector2(defaultWidth, defaultHeight);

            while (true)
            {
                if (bubbleText.rectTransform.rect.height >= LayoutUtility.GetPreferredHeight(bubbleText.rectTransform))
                {
                    break;
                }

                if (xMultiplier == yMultiplier)
                {
                    xMultiplier++;
                    underlayImg.rectTransform.sizeDelta = new Vector2(defaultWidth + widthStep * xMultiplier, defaultHeight + heightStep * yMultiplier);
                }
                else
                {
                    yMultiplier++;
                    underlayImg.rectTransform.sizeDelta = new Vector2(defaultWidth + widthStep * xMultiplier, defaultHeight + heightStep * yMultiplier);
                }
            }
        }

        private string toRGBHex(Color c)
        {
            // Builds an RGBA rich-text color such as #FF00007F for red at half alpha.
            return $"#{ToByte(c.r):X2}{ToByte(c.g):X2}{ToByte(c.b):X2}{ToByte(c.a):X2}";
        }

        private byte ToByte(float f)
        {
            // Clamps, then truncates: 0.5 gives 127.
            f = Mathf.Clamp01(f);
            return (byte)(f * 255);
        }
    }
}
