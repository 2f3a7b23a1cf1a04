/*
 * Sequences the Triumph screen's show and hide animations in response to events raised by the
 * TriumphScreenController on the same object. On enable it blurs the background through a new
 * BackgroundPrepareAnimationController and only then enables the canvas group, hides every table
 * row and fires the Animator's Enable trigger. StartEnablingTableItems then fades rows in one
 * after another, and only after the last row sets the blood drops count and turns the buttons on.
 * On disable it releases blur tokens, hides the canvas, zeroes the drops, fires Disable and turns
 * the buttons off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CanvasGroupExtension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.TriumphScreen
{
    /// <summary>
    /// Animation controller for the Triumph Screen (Victory Screen).
    /// </summary>
    public class TriumphScreenAnimationController : MonoBehaviour
    {
        [SerializeField]
        private float timeToPrepareBackground = 0;

        /// <summary>
        /// Alpha added per second to the row being faded; for example 2 makes each row take about
        /// half a second.
        /// </summary>
        [SerializeField]
        private float tableItemsAlphaStep = 0;
        [SerializeField]
        private Animator bloodDropsAnim = null;
        [SerializeField]
        private CanvasGroup[] tableItemsCanvasGroups = null;

        private TriumphScreenController screenController;
        private ScreenButtonsManagerBase buttonsManager;
        private Animator anim;
        private BlurTokenController blurTokenController;
        /// <summary>
        /// Kept so onScreenDisable can release the token this animation holds; null when no blur
        /// animation has been started.
        /// </summary>
        private BackgroundPrepareAnimationController currentBackgroundAnim;

        private void Awake()
        {
            anim = gameObject.GetComponent<Animator>();
            screenController = gameObject.GetComponent<TriumphScreenController>();
            buttonsManager = gameObject.GetComponentInChildren<ScreenButtonsManagerBase>();
            // GetComponentInParent also searches this object, so the blur controller may sit here
            // or on any ancestor.
            blurTokenController = gameObject.GetComponentInParent<BlurTokenController>();
        }
        private void Start()
        {
            screenController.OnScreenEnable += onScreenEnable;
            screenController.OnScreenDisable += onScreenDisable;
        }

        private void onScreenEnable()
        {
            // Rows are reset to alpha 0 only after the blur finishes, right before the Enable
            // trigger.
            animateBackground(() =>
            {
                screenController.CurrentCanvasGroup.Enable();
                for (int i = 0; i < tableItemsCanvasGroups.Length; i++)
                {
                    tableItemsCanvasGroups[i].alpha = 0f;
                }

                anim.SetTrigger("Enable");
            });
        }

        private void onScreenDisable()
        {
            // Releases this animation's token first, then force releases all remaining tokens so
            // no blur is left behind by other users.
            if(currentBackgroundAnim != null)
            {
                blurTokenController.ReleaseToken(currentBackgroundAnim);
                Debug.Log("Releasing blur, Triumph screen.");
                currentBackgroundAnim = null;
            }
            blurTokenController.ForceReleaseTokens();
            Debug.Log("Force releasing all blur tokens.");

            screenController.CurrentCanvasGroup.Disable();
            bloodDropsAnim.SetInteger("DropsCount", 0);            
            anim.SetTrigger("Disable");
            buttonsManager.DisableButtonsActivity();
        }

        private void animateBackground(Action onFinished)
        {
            currentBackgroundAnim = new BackgroundPrepareAnimationController(screenController, blurTokenController, timeToPrepareBackground);
            currentBackgroundAnim.AnimateBackground(onFinished);
        }

        /// <summary>
        /// Fades rows strictly one at a time: the current row gains alpha each frame and the index
        /// moves on only once it reaches 1, ending when the index passes the array length.
        /// </summary>
        private IEnumerator enablingTableItems(int tableItemsCount, int dropsCount)
        {
            int lastActiveItem = 0;
            while (lastActiveItem < tableItemsCanvasGroups.Length)
            {
                yield return new WaitForEndOfFrame();
                tableItemsCanvasGroups[lastActiveItem].alpha = Mathf.Clamp01(tableItemsCanvasGroups[lastActiveItem].alpha + tableItemsAlphaStep * Time.deltaTime);

                if (Mathf.Approximately(tableItemsCanvasGroups[lastActiveItem].alpha, 1f))
                {
                    tableItemsCanvasGroups[lastActiveItem].alpha = 1f;
                    if (lastActiveItem == tableItemsCount)
                    {
                        // Example with tableItemsCount 3: after row 3 finishes the index jumps by
                        // 5 to 8, skipping rows 4 to 7; with 7, as passed below, it moves from 7
                        // to 8 like a normal step.
                        lastActiveItem += 7 - tableItemsCount + 1;
                    }
                    else
                    {
                        lastActiveItem++;
                    }
                }
            }
            // Drops and buttons are set only after every row has faded in, so the player cannot
            // press a button during the fade.
            bloodDropsAnim.SetInteger("DropsCount", dropsCount);
            buttonsManager.EnableButtonsActivity();
        }

        public void StartEnablingTableItems()
        {
            StartCoroutine(enablingTableItems(7, ScoreManager.Instance.CurrentBloodGain));
        }
    }
}
