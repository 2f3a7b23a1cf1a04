/*
 * Runs the pre-level character screen with two tabs, gun (ID 0) and skill path (ID 1). Enabling
 * resets the animator and focus, loads both tabs by requesting skill and weapon data through
 * events, subscribes to input and skill-update events, and shows the canvas; disabling
 * unsubscribes and hides it. Horizontal input toggles focus between the two tabs with a short
 * cooldown and selects the matching button, while OnTabSelected records a tab and triggers its
 * animation. Confirm input or a tab button press reports the focused tab through OnTabConfirmed.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using CanvasGroupExtension;

using GALDEVIO.UI.PreLevel.CharacterScreen;

namespace GALDEVIO.UI.PreLevel
{
    public class CharacterScreenController : MyBehaviour, IPreLevelSubscreen
    {
        #region Fields, Properties
        /// <summary>
        /// Receives the focused tab ID, 0 for gun or 1 for path.
        /// </summary>
        public Action<int> OnTabConfirmed;

        public Button GunTabButton;
        public Button SkillTabButton;

        // Components
        private Animator tabsAnim;
        private CanvasGroup canvasGroup;

        private PreLevelGunTab gunTab;
        private PreLevelPathTab pathTab;

        // variables
        private int focusedTabID;
        /// <summary>
        /// Set for 0.2 seconds after each horizontal switch by HorizontalBlock; horizontal input
        /// arriving in that window is ignored.
        /// </summary>
        private bool InputHorizontalBlocker;
        /// <summary>
        /// Guards against double subscription, since EnableSubscreen and ReeanbleSubscreen both
        /// subscribe.
        /// </summary>
        private bool isSubscribed;
        #endregion

        #region Unity API
        public override void Awake()
        {
            base.Awake();

            tabsAnim = gameObject.GetComponent<Animator>();
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            gunTab = gameObject.GetComponent<PreLevelGunTab>();
            pathTab = gameObject.GetComponent<PreLevelPathTab>();
        }
        #endregion

        #region Class specific
        /// <summary>
        /// The input and skill-update events are subscribed only while the screen is active,
        /// through subscribeEvents, not here at startup.
        /// </summary>
        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();
        }
        #endregion

        #region Event Callbacks
        private void OnUpdateSkillInfo(EventContextBase context)
        {
            // Expects the event to carry a RequestSkillsEventContext; any other context type gives
            // null from the as-cast.
            RequestSkillsEventContext skillsRequest = context as RequestSkillsEventContext;

            Debug.Log("Character screen stats updated.");
            pathTab.InitContent(skillsRequest);
        }

        private void subscribeEvents()
        {
            if(!isSubscribed)
            {
                Subscribe<UpdateSkillInfos>(OnUpdateSkillInfo);
                Subscribe<InputHorizontalMenuEvent>(onHorizontalInput);
                Subscribe<CharacterScreenConfirmEvent>(onInspectInput);
            }
            isSubscribed = true;
        }

        private void unsubscribeEvents()
        {
            if (isSubscribed)
            {
                Unsubscribe<UpdateSkillInfos>(OnUpdateSkillInfo);
                Unsubscribe<InputHorizontalMenuEvent>(onHorizontalInput);
                Unsubscribe<CharacterScreenConfirmEvent>(onInspectInput);
            }
            isSubscribed = false;
        }

        private void onInspectInput(EventContextBase context)
        {
            if(OnTabConfirmed != null)
            {
                OnTabConfirmed.Invoke(focusedTabID);
            }
        }

        private void onHorizontalInput(EventContextBase context)
        {
            if(InputHorizontalBlocker)
            {
                return;
            }

            InputEventContext inputCxt = context as InputEventContext;
            bool performedAction = false;

            // The 0.4 dead zone ignores small axis values in either direction.
            if(inputCxt.FloatValue < -0.4f)
            {
                // Adds 2 before the modulo so 0 wraps to 1 rather than -1; with two tabs, both
                // directions just toggle between 0 and 1.
                focusedTabID = (focusedTabID - 1 + 2) % 2;
                // Only one branch can run, so this turns false to true and marks that focus moved.
                performedAction = !performedAction;
            }
            else if(inputCxt.FloatValue > 0.4f)
            {
                focusedTabID = (focusedTabID + 1) % 2;
                performedAction = !performedAction;
            }

            if(performedAction)
            {
                StartCoroutine(HorizontalBlock());

                // This method only changes focusedTabID and the selected button; the tab animation
                // is set in focusTab, reached through OnTabSelected.
                if (focusedTabID == 0)
                {
                    GunTabButton.Select();
                }
                else if (focusedTabID == 1)
                {
                    SkillTabButton.Select();
                }
            }
        }
        #endregion

        #region Button Callbacks
        public void OnTabConfirm()
        {
            if (OnTabConfirmed != null)
            {
                // The cooldown is cleared only when a listener exists; with no listener the press
                // does nothing.
                InputHorizontalBlocker = false;
                OnTabConfirmed.Invoke(focusedTabID);
            }
        }

        public void OnPointerEnter(Button button)
        {
            button.Select();
        }

        public void OnTabSelected(int tab)
        {
            focusedTabID = tab;
            focusTab(tab);
        }
        #endregion

        #region Class API
        private void focusTab(int id)
        {
            if (id == 0)
            {
                // The opposite trigger is reset so a trigger left set by an earlier switch cannot
                // also fire after this one.
                tabsAnim.ResetTrigger("FocusPath");
                tabsAnim.SetTrigger("FocusGun");
            }
            else
            {
                tabsAnim.ResetTrigger("FocusGun");
                tabsAnim.SetTrigger("FocusPath");
            }
        }

        private void loadTabsData()
        {
            RequestSkillsEventContext requestSkills = new RequestSkillsEventContext(this);
            Notify<RequestSkillsEvent>(requestSkills);

            WeaponInfoRequestEventContext requestWeapons = new WeaponInfoRequestEventContext(this);
            Notify<WeaponInfoRequestEvent>(requestWeapons);

            // The request contexts are read right after Notify, so listeners must fill them during
            // the call; Primary.Weapon must be set for the gun tab.
            pathTab.InitContent(requestSkills);
            gunTab.InitContent(requestWeapons.Primary.Weapon);

            Debug.Log("Character screen loaded.");
        }
        #endregion

        #region Interface Implementation
        public void EnableSubscreen()
        {
            // Rebind returns the animator to its default state, alongside focus being reset to the
            // gun tab.
            tabsAnim.Rebind();
            focusedTabID = 0;
            InputHorizontalBlocker = false;

            // Data is loaded before subscribing here, while ReeanbleSubscreen subscribes first; in
            // both, the canvas is shown last.
            loadTabsData();
            subscribeEvents();

            canvasGroup.Enable();
        }

        void IPreLevelSubscreen.DisableSubscreen()
        {
            unsubscribeEvents();
            canvasGroup.Disable();
        }

        void IPreLevelSubscreen.ReeanbleSubscreen()
        {
            subscribeEvents();
            loadTabsData();

            canvasGroup.Enable();
        }
        #endregion

        #region Coroutines
        private IEnumerator HorizontalBlock()
        {
            InputHorizontalBlocker = true;
            // WaitForSeconds counts scaled time, so the block lasts longer than 0.2 real seconds
            // when the time scale is below 1.
            yield return new WaitForSeconds(0.2f);

            InputHorizontalBlocker = false;
        }
        #endregion
    }
}
