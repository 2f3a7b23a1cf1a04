/*
 * Shows the gunfight title banner with per-letter animation. Start splits gunfightText into one
 * TMP_Text per character, cloned from a template and scaled to zero, and hides the group.
 * EnableBanner starts the animator and the Spine guns animation, shows the group, and runs a
 * coroutine that scales the letters up one after another along characterScaleCurve. After a
 * one-second hold it triggers the animator's Disable, fades the letters out in the same order, and
 * then hides the group again.
 */
using System.Collections;
using System.Collections.Generic;

using Spine.Unity;
using TMPro;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class GunfightTitleController : MonoBehaviour
    {
        [SerializeField]
        private string gunfightText;

        [SerializeField]
        private AnimationClip animationClip;

        [Header("Enabling anim vars")]
        [SerializeField]
        private float singleCharacterAnimTime;

        [Header("Disabling anim vars")]
        [SerializeField]
        private float singleCharacterDisablingAnimTime;

        [Space(5)]
        [SerializeField]
        private AnimationCurve characterScaleCurve;

        /// <summary>
        /// Template for the first letter; the other letters are cloned from it under the same
        /// parent.
        /// </summary>
        [SerializeField]
        private TMP_Text oneCharacterText;

        private Animator animator;
        private SkeletonGraphic gunsAnim;
        private CanvasGroup canvasGroup;

        private List<TMP_Text> characterTexts = new List<TMP_Text>();

        private void Awake()
        {
            this.animator = gameObject.GetComponentInChildren<Animator>();
            this.gunsAnim = gameObject.GetComponentInChildren<SkeletonGraphic>();
            this.canvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        private void Start()
        {
            initTextCharacters();

            CanvasGroupExtension.CanvasGroupExtension.Disable(canvasGroup);
        }

        private void initTextCharacters()
        {
            // Index 0 is read directly, so gunfightText must not be empty.
            oneCharacterText.text = gunfightText[0].ToString();
            characterTexts.Add(oneCharacterText);
            oneCharacterText.transform.localScale = Vector2.zero;

            for (int i = 1; i < gunfightText.Length; i++)
            {
                GameObject newTextObj = GameObject.Instantiate(oneCharacterText.gameObject, Vector3.zero, Quaternion.identity, oneCharacterText.transform.parent);

                TMP_Text newText = newTextObj.GetComponent<TMP_Text>();
                newText.text = gunfightText[i].ToString();

                newTextObj.transform.localScale = Vector2.zero;

                characterTexts.Add(newText);
            }
        }

        public void EnableBanner()
        {
            animator.Play("GunfightTitleEnabling", 0, 0);
            // Plays the Spine track 0 animation once, without looping.
            gunsAnim.AnimationState.SetAnimation(0, "animation", false);
            CanvasGroupExtension.CanvasGroupExtension.Enable(canvasGroup);

            StartCoroutine(animateEnablingGunfightText());
        }

        private IEnumerator animateEnablingGunfightText()
        {
            float letterEnablingDelay = 2 / characterTexts.Count;

            float currentTime = 0;
            foreach (TMP_Text letter in characterTexts)
            {
                // Resets every letter to opaque white, undoing the fade-out from an earlier
                // showing.
                letter.color = Color.white;
            }

            while (true)
            {
                yield return new WaitForEndOfFrame();

                currentTime += Time.deltaTime;

                float param = 0;
                for (int i = 0; i < characterTexts.Count; i++)
                {
                    // Letter i starts i delays after the first letter and grows over
                    // singleCharacterAnimTime; the curve input is clamped to [0, 1].
                    param = (currentTime - letterEnablingDelay * i) / singleCharacterAnimTime;
                    float letterScale = characterScaleCurve.Evaluate(Mathf.Clamp01(param));

                    characterTexts[i].transform.localScale = new Vector3(letterScale, letterScale, 1);
                }

                // After the loop, param holds the last letter's value, so the animation ends once
                // the final letter is fully scaled.
                if (param >= 1)
                    break;
            }

            yield return new WaitForSeconds(1);

            animator.SetTrigger("Disable");
            StartCoroutine(animateDisablingGunfightText());
        }

        private IEnumerator animateDisablingGunfightText()
        {
            // Spreads the disable clip's length over the letters to get the fade stagger; for
            // example, 1.2 seconds and 6 letters give 0.2 seconds per letter.
            float letterDisablingDelay = animationClip.length / characterTexts.Count;

            float currentTime = 0;
            while (true)
            {
                yield return new WaitForEndOfFrame();

                currentTime += Time.deltaTime;

                float param = 0;
                for (int i = 0; i < characterTexts.Count; i++)
                {
                    // Alpha falls linearly to 0 over singleCharacterDisablingAnimTime, starting i
                    // delays after the first letter.
                    param = 1 - (currentTime - letterDisablingDelay * i) / singleCharacterDisablingAnimTime;

                    Color letterColor = characterTexts[i].color;
                    letterColor.a = param;

                    characterTexts[i].color = letterColor;
                }

                // Again decided by the last letter, so the group is hidden only after that letter
                // has faded.
                if (param <= 0)
                    break;
            }

            CanvasGroupExtension.CanvasGroupExtension.Disable(canvasGroup);
        }
    } 
}
