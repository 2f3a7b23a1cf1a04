/*
 * Controls the skill tree subscreen and acts as the hub for its sibling components, which
 * subscribe to its public callbacks. EnableSubscreen stores the path, raises OnScreenEnabled,
 * shows the canvas group and starts a 0.2 second coroutine that only then subscribes to
 * UpdateSkillDataEvent and CharacterScreenConfirmEvent. DisableSubscreen cancels a pending delay,
 * unsubscribes, raises OnScreenDisabled and hides the group. Those events are forwarded to
 * OnSkillDataUpdated and OnConfirmInput, and isSubscribed keeps the handlers registered at most
 * once.
 */
using System;
using System.Collections;
using GALDEVIO.Localization;
using CanvasGroupExtension;
using UnityEngine;

namespace GALDEVIO.UI.PreLevel
{
    public class SkillTreeScreenController : MyBehaviour, IPreLevelSubscreen
    {
        #region Fields
        /// <summary>
        /// Looked up again on every read, for the current SkillPath.
        /// </summary>
        public JackPathSpritesMap.JackPathSpriteMap GetCurrentJackSpritesMap { get { return jacksPathSpriteMap.GetJacksPathMap(SkillPath); } }
        public SkillControl.SkillPath SkillPath { get; private set; }
        public bool IsScreenEnabled { get { return currentCanvasGroup.IsEnabled(); } }

        public Action OnScreenEnabled;
        public Action OnScreenDisabled;
        public Action OnConfirmInput;
        /// <summary>
        /// Receives null when an update's context is not a RequestSkillsEventContext, because of
        /// the as cast in onSkillDataUpdated.
        /// </summary>
        public Action<RequestSkillsEventContext> OnSkillDataUpdated;

        [SerializeField] private JackPathSpritesMap jacksPathSpriteMap;
        private SkillTreeLocalizationController localizationController;
        private CanvasGroup currentCanvasGroup;
        private Coroutine DelaySubsCoroutine;
        /// <summary>
        /// Stored so that ReeanbleSubscreen can repeat the last EnableSubscreen call.
        /// </summary>
        private bool isTemporaryPath;
        private bool isSubscribed;
        #endregion

        #region MonoBehaviour logic
        public override void Awake()
        {
            base.Awake();
            localizationController = gameObject.GetComponent<SkillTreeLocalizationController>();
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        public override void Start()
        {
            base.Start();
            // The screen starts hidden until EnableSubscreen is called.
            currentCanvasGroup.Disable();
        }
        #endregion

        #region Subscription

        /// <summary>
        /// Call this method ONLY from EnableScreen + started delayCoroutine!
        /// </summary>
        private void subscribeEvents()
        {
            if (!isSubscribed)
            {
                Subscribe<UpdateSkillDataEvent>(onSkillDataUpdated);
                Subscribe<CharacterScreenConfirmEvent>(onConfirm);
            }

            // Set after the guarded block, so a second call changes nothing.
            isSubscribed = true;
        }

        /// <summary>
        /// Use this method only since it will cease subscribing delayCor if needed.
        /// </summary>
        private void unsubscribeEvents()
        {
            // Stopping the pending delay keeps it from subscribing after the screen has been
            // disabled.
            if (DelaySubsCoroutine != null)
            {
                StopCoroutine(DelaySubsCoroutine);
                DelaySubsCoroutine = null;
            }

            if (isSubscribed)
            {
                Unsubscribe<UpdateSkillDataEvent>(onSkillDataUpdated);
                Unsubscribe<CharacterScreenConfirmEvent>(onConfirm);
            }

            isSubscribed = false;
        }
        #endregion

        #region Handling input
        private void onConfirm(EventContextBase context)
        {
            if (OnConfirmInput != null)
            { OnConfirmInput(); }
        }

        private void onSkillDataUpdated(EventContextBase context)
        {
            var data = context as RequestSkillsEventContext;

            if (OnSkillDataUpdated != null)
            { OnSkillDataUpdated(data); }
        }
        #endregion

        #region Setup
        public void EnableSubscreen(bool isTemporaryPath, SkillControl.SkillPath path)
        {
            // Calling this again while a delay is still pending stops the earlier coroutine
            // before starting a new one; the isSubscribed guard still stops a double
            // subscription.
            if (DelaySubsCoroutine != null)
            { StopCoroutine(DelaySubsCoroutine); }
            DelaySubsCoroutine = StartCoroutine(DelaySubscription());
            // The path and flag are stored before OnScreenEnabled is raised, so listeners read the
            // new SkillPath.
            this.isTemporaryPath = isTemporaryPath;
            SkillPath = path;

            if (OnScreenEnabled != null)
            { OnScreenEnabled(); }

            // Enabled after the callback, so IsScreenEnabled still reports the old state while
            // listeners run.
            currentCanvasGroup.Enable();
        }

        void IPreLevelSubscreen.DisableSubscreen()
        {
            unsubscribeEvents();

            if (OnScreenDisabled != null)
            { OnScreenDisabled(); }

            currentCanvasGroup.Disable();
        }

        /// <summary>
        /// Repeats EnableSubscreen with the last stored flag and path, which also restarts the
        /// subscription delay.
        /// </summary>
        void IPreLevelSubscreen.ReeanbleSubscreen()
        { EnableSubscreen(isTemporaryPath, SkillPath); }
        #endregion

        /// <summary>
        /// We wait a bit - typically 200 - 250 ms - to pass the b button if it was pressed while some fast transit to choose character.
        /// </summary>
        public IEnumerator DelaySubscription()
        {
            // WaitForSeconds counts scaled time, so the delay follows Time.timeScale.
            yield return new WaitForSeconds(0.2f);
            subscribeEvents();
            // Cleared once the coroutine is done, so unsubscribeEvents does not try to stop a
            // finished coroutine.
            DelaySubsCoroutine = null;
        }
    }
}
