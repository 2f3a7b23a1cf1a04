/*
 * Drives the chapter select screen through the IScreenControllable calls. EnableScreen reads the
 * profile ID from an OpeningContext and fetches that profile through a CurrentProfileRequestEvent.
 * It hands the profile to panel listeners through OnProfileChanged and gives the chapter lock
 * flags to the buttons manager. It also wires each unlocked button to announce its chapter through
 * OnChapterSelectedEvent. DisableScreen plays the closing animation and reports completion from a
 * coroutine once the animator reaches DisabledPanelState, while ShutDownScreen and TurnOnScreen
 * jump straight to the end states. One coroutine handle is shared, so a later screen call cancels
 * a pending disable wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using CanvasGroupExtension;

using GALDEVIO.Localization;

namespace GALDEVIO.UI
{
    public class ChapterSelectScreenController : MyBehaviour, IScreenControllable
    {
        /// <summary>
        /// Raised from EnableScreen with the fetched profile, before the buttons are initialized.
        /// </summary>
        public Action<PlayerProfileScript> OnProfileChanged;

        [SerializeField]
        private CanvasGroup buttonTipsCanvasGroup;

        [SerializeField]
        private Color lockedColor;

        [SerializeField]
        private TMP_FontAsset unlockedFontAsset;

        [SerializeField]
        private TMP_FontAsset lockedFontAsset;

        /// <summary>
        /// Matched by index with profile.UnlockedChapters and the localized ChapterNames, which
        /// must each have at least as many entries.
        /// </summary>
        [SerializeField]
        private ButtonTextPair[] buttonTextPairs;

        private CanvasGroup canvasGroup;
        private Animator anim;

        private ChapterSelectButtonsManager buttonsManager;
        private ChapterSelectLocalizationController localizationCTRL;

        /// <summary>
        /// The wait started by DisableScreen. DisableScreen, EnableScreen, ShutDownScreen and
        /// TurnOnScreen all stop it, which drops its callback.
        /// </summary>
        private Coroutine waitForDisablingCoroutine;

        /// <summary>
        /// Set by EnableScreen and reused for profile requests and chapter-selected events.
        /// </summary>
        private int currentProfileID;


        /// <summary>
        /// Disabled only once the animator reaches the state named DisabledPanelState.
        /// </summary>
        bool IScreenControllable.IsScreenDisabled
        {
            get
            {
                return anim.GetCurrentAnimatorStateInfo(0).IsName("DisabledPanelState");
            }
        }

        [Serializable]
        public class ButtonTextPair
        {
            public Button button;
            public TMP_Text text;
        }

        public override void Awake()
        {
            base.Awake();

            anim = gameObject.GetComponentInChildren<Animator>();
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            buttonsManager = gameObject.GetComponentInChildren<ChapterSelectButtonsManager>();
            localizationCTRL = gameObject.GetComponent<ChapterSelectLocalizationController>();
        }

        public override void Start()
        {
            base.Start();

            // The screen starts hidden and non-interactive until EnableScreen or TurnOnScreen
            // runs.
            canvasGroup.Disable();
        }

        private void setupButtonEvents()
        {
            var profile = new RequestProfileEventContext(this, currentProfileID);
            // Profile is read right after Notify, so the request handler must fill it before
            // Notify returns.
            Notify<CurrentProfileRequestEvent>(profile);

            var resources = localizationCTRL.CurrentTextResources;

            for(int cursor = 0; cursor < buttonTextPairs.Length; ++cursor)
            {
                if(!profile.Profile.UnlockedChapters[cursor].Locked)
                {
                    // Copied into a local declared inside the loop so each click listener captures
                    // its own chapter ID rather than the loop counter.
                    var chapterID = resources.ChapterNames[cursor].ChapterID;

                    buttonTextPairs[cursor].button.enabled = true;
                    // Earlier listeners are removed first so each opening leaves exactly one.
                    buttonTextPairs[cursor].button.onClick.RemoveAllListeners();
                    buttonTextPairs[cursor].button.onClick.AddListener(() => {
                        Notify<OnChapterSelectedEvent>(new OnChapterSelectedEventContext(this, currentProfileID, chapterID));
                    });

                    // Without an unlocked font asset the text keeps its current font; only its
                    // color and text change.
                    if (unlockedFontAsset != null)
                        buttonTextPairs[cursor].text.font = unlockedFontAsset;
                    buttonTextPairs[cursor].text.color = Color.white;
                    buttonTextPairs[cursor].text.text = resources.ChapterNames[cursor].ChapterNameText;
                }
                else
                {
                    // Locked buttons lose all listeners, are disabled, and show the shared locked
                    // text instead of a chapter name.
                    buttonTextPairs[cursor].button.onClick.RemoveAllListeners();
                    buttonTextPairs[cursor].button.enabled = false;

                    buttonTextPairs[cursor].text.font = lockedFontAsset;
                    buttonTextPairs[cursor].text.color = lockedColor;
                    buttonTextPairs[cursor].text.text = resources.LockedText;
                }    
            }
        }

        /// <summary>
        /// Called from DisableScreen so a closing screen no longer sends chapter selections.
        /// </summary>
        private void clearButtonEvents()
        {
            for(int cursor = 0; cursor < buttonTextPairs.Length; ++cursor)
            {
                buttonTextPairs[cursor].button.onClick.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Polls animator layer 0 once per frame and invokes the callback once the disabled state
        /// is reached; it keeps waiting for as long as that state is not entered.
        /// </summary>
        private System.Collections.IEnumerator waitForDisabled(Action onScreenDisabled)
        {
            while(!anim.GetCurrentAnimatorStateInfo(0).IsName("DisabledPanelState"))
            {
                yield return null;
            }

            onScreenDisabled?.Invoke();
        }

        void IScreenControllable.DisableScreen(Action onScreenDisabled)
        {
            // Stopping an earlier wait means its callback is never called; only the latest
            // DisableScreen callback can run.
            if (waitForDisablingCoroutine != null)
                StopCoroutine(waitForDisablingCoroutine);

            // The trigger is set only when resting in an Enabled-tagged state or transitioning out
            // of a Disabled-tagged one. When resting in a Disabled-tagged state, or transitioning
            // out of an Enabled-tagged one, no trigger is set.
            if (anim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled") && !anim.IsInTransition(0) ||
                 anim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") && anim.IsInTransition(0))
                anim.SetTrigger("DisableScreen");

            buttonsManager.DisableButtonsActivity();
            waitForDisablingCoroutine = StartCoroutine(waitForDisabled(onScreenDisabled));

            clearButtonEvents();

            buttonTipsCanvasGroup.Disable();
        }

        void IScreenControllable.EnableScreen(EventContextBase extraOpeningContext)
        {
            // Expects an OpeningContext; any other type leaves context null and the next line
            // throws.
            var context = extraOpeningContext as OpeningContext;
            currentProfileID = context.ProfileID;

            if (waitForDisablingCoroutine != null)
                StopCoroutine(waitForDisablingCoroutine);

            canvasGroup.Enable();

                // Mirror of the check in DisableScreen, using the EnableScreen trigger.
                if (anim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") && !anim.IsInTransition(0) ||
                              anim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled") && anim.IsInTransition(0))
                anim.SetTrigger("EnableScreen");

            var profile = new RequestProfileEventContext(this, currentProfileID);
            Notify<CurrentProfileRequestEvent>(profile);

            // Fired before InitButtons so the panel holds the profile before any hover can arrive.
            OnProfileChanged?.Invoke(profile.Profile);

            // Produces one lock flag per chapter. InitButtons must run before
            // EnableButtonsActivity because input handling reads these flags.
            buttonsManager.InitButtons(profile.Profile.UnlockedChapters.Select(u => u.Locked).ToArray());
            buttonsManager.EnableButtonsActivity();

            // Requests the profile again in order to label and wire the buttons.
            setupButtonEvents();

            buttonTipsCanvasGroup.Enable();
        }

        void IScreenControllable.ShutDownScreen()
        {
            if (waitForDisablingCoroutine != null)
                StopCoroutine(waitForDisablingCoroutine);

            canvasGroup.Disable();
            // Jumps layer 0 to the start of DisabledPanelState with no closing animation and no
            // callback; button click listeners are left in place.
            anim.Play("DisabledPanelState", 0, 0f);

            buttonsManager.DisableButtonsActivity();

            buttonTipsCanvasGroup.Disable();
        }

        void IScreenControllable.TurnOnScreen()
        {
            if (waitForDisablingCoroutine != null)
                StopCoroutine(waitForDisablingCoroutine);

            canvasGroup.Enable();
            // Reopens immediately without fetching the profile or re-initializing the buttons, so
            // the lock flags from the last EnableScreen stay in use.
            anim.Play("EnabledPanelState", 0, 0f);

            buttonsManager.EnableButtonsActivity();

            buttonTipsCanvasGroup.Enable();
        }

        void IScreenControllable.DisableFocus()
        {
            // Only hides the button tips; button input stays active.
            buttonTipsCanvasGroup.Disable();
        }

        /// <summary>
        /// Carries the ID of the profile the screen should open with.
        /// </summary>
        public class OpeningContext : EventContextBase
        {
            public readonly int ProfileID;

            public OpeningContext(MyBehaviour eventSource, int profileID) : base(eventSource)
            {
                this.ProfileID = profileID;
            }
        }
    }
}
