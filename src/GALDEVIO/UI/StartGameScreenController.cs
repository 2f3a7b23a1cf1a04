/*
 * Runs the profile-slot start screen. It collects the slot buttons in its children, sorts them top
 * to bottom to assign IDs, links their keyboard navigation into a loop, and fills each slot from
 * GameControl.Instance.AllProfiles by the same index. Hovering a slot plays the matching panel
 * animation and records currentHoveredButtonID, which then picks the profile for continue, chapter
 * select and the right-side content screen opened by a press. As an IScreenControllable it
 * switches the canvas group, panel animator, vertical-input subscription, selection and button
 * tips. Only DisableScreen waits in a coroutine for DisabledPanelState before calling back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALDEVIO.UI.StartGame;
using CanvasGroupExtension;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class StartGameScreenController : MyBehaviour, IScreenControllable
    {
        /// <summary>
        /// Serializable so that the table from skill path to miniature sprite can be filled in the
        /// Inspector; each slot uses it to find the image for its profile's selected path.
        /// </summary>
        [Serializable]
        public class PathSpriteMapping
        {
            public SkillControl.SkillPath Path;
            public Sprite PathSprite;
        }

        [SerializeField] private PathSpriteMapping[] pathSpriteMiniaturesMapping;
        [SerializeField] private CanvasGroup buttonTipsCanvasGroup;
        [SerializeField] private Animator panelContentAnim;

        private CanvasGroup currentCanvasGroup;
        private StartGameScreenButtonController[] buttons;
        /// <summary>
        /// An index into the sorted buttons array. It starts at 0, so before any hover the top slot
        /// counts as current.
        /// </summary>
        private int currentHoveredButtonID;

        private Coroutine waitForDisablingCoroutine;
        bool IScreenControllable.IsScreenDisabled
        {
            get
            {
                // The screen counts as disabled only once the panel animator is in
                // DisabledPanelState by name, while the lifecycle methods choose their triggers by
                // state tag.
                return panelContentAnim.GetCurrentAnimatorStateInfo(0).IsName("DisabledPanelState");
            }
        }

        public override void Awake()
        {
            base.Awake();
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            buttons = gameObject.GetComponentsInChildren<StartGameScreenButtonController>();

            // Subscribed in Awake, before sorting; the handler receives the ButtonID, so the
            // reordering in Start does not change which slot is reported.
            foreach(var btn in buttons)
            {
                btn.OnButtonPressed += onSlotButtonClicked;
            }
        }

        public override void Start()
        {
            base.Start();
            // IDs must be set first, because setupButtonIDs replaces buttons with the sorted array
            // that the navigation loop indexes.
            setupButtonIDs();
            setupButtonsNavigation();
        }

        private void onSlotButtonClicked(int buttonID)
        {
            // Interaction is switched off before the right-side screen is requested, so the slots
            // take no input while it is open; the pressed ID is passed along with the request.
            setButtonsInteractionActive(false);
            Notify<OnMenuScreenEnableEvent>(new OnMenuScreenEnableEventContext(this, typeof(StartGame.RightSideContentController), ScreensManager.PreviousScreenAction.SCREEN_ENABLED, null, buttonID));
        }

        private void subscribeForEvents()
        {
            if (!IsSubscribedToEvent<InputVerticalMenuEvent>())
            {
                Subscribe<InputVerticalMenuEvent>(onVerticalInput);
            }
        }

        private void unsubscribeEvents()
        {
            if (IsSubscribedToEvent<InputVerticalMenuEvent>())
            {
                Unsubscribe<InputVerticalMenuEvent>(onVerticalInput);
            }
        }

        private void setupButtonsNavigation()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                Navigation buttonNavigation;
                buttonNavigation = new Navigation();
                buttonNavigation.mode = Navigation.Mode.Explicit;
                // Navigation wraps around. With 3 buttons, down from index 2 goes to (2+1)%3 = 0,
                // and up from index 0 goes to (0-1+3)%3 = 2.
                buttonNavigation.selectOnDown = buttons[(i + 1) % buttons.Length].GetButton();
                buttonNavigation.selectOnUp = buttons[(i - 1 + buttons.Length) % buttons.Length].GetButton();
                buttons[i].GetButton().navigation = buttonNavigation;
            }
        }

        private void onVerticalInput(EventContextBase context)
        {
            // Acts only when nothing is selected, for example after ButtonsHoverDisabled cleared
            // the selection; otherwise the explicit navigation set up above moves the selection.
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                InputEventContext inputContext = context as InputEventContext;
                if (inputContext.KeyDown)
                {
                    // A negative axis value selects the top slot, index 0; any other value selects
                    // the bottom slot.
                    if (inputContext.FloatValue < 0)
                    {
                        EventSystem.current.SetSelectedGameObject(buttons[0].gameObject);
                    }
                    else
                    {
                        EventSystem.current.SetSelectedGameObject(buttons[buttons.Length - 1].gameObject);
                    }
                }
            }
        }

        private void setupButtonIDs()
        {
            // Sorting by world y, highest first, puts the topmost button at index 0. For example,
            // buttons at y 300, 100 and 200 get IDs 0, 2 and 1.
            buttons = buttons.OrderByDescending(b => b.transform.position.y).ToArray();
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].ButtonID = i;
            }
        }

        private void setupButtonSlots()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                // Button i shows profile i, so AllProfiles needs at least as many entries as there
                // are buttons.
                if (GameControl.Instance.AllProfiles[i].EmptySlot)
                {
                    buttons[i].SetSlotAsEmpty();
                }
                else
                {
                    buttons[i].SetSlotAsUsed(GameControl.Instance.AllProfiles[i], pathSpriteMiniaturesMapping);
                }
            }
        }

        private void playPanelAnim(int buttonID)
        {
            // Only IDs 0 to 2 and -1 have a panel trigger; any other ID leaves the panel animator
            // unchanged.
            switch (buttonID)
            {
                case -1:
                    panelContentAnim.SetTrigger("DisableFocus");
                    break;
                case 0:
                    panelContentAnim.SetTrigger("FirstFocus");
                    break;
                case 1:
                    panelContentAnim.SetTrigger("SecondFocus");
                    break;
                case 2:
                    panelContentAnim.SetTrigger("ThirdFocus");
                    break;
            }
        }

        public void ButtonsHoverDisabled(StartGameScreenButtonController unhoveredButton)
        {
            // Only the current hovered button may clear the selection and reset the panel. This
            // way, the DisableHover calls that ButtonHovered makes on the other buttons do not
            // undo the new selection.
            if (buttons[currentHoveredButtonID].Equals(unhoveredButton))
            {
                EventSystem.current.SetSelectedGameObject(null);
                playPanelAnim(-1);
            }
        }

        public void ButtonHovered(StartGameScreenButtonController currentHoveredButton)
        {
            // The index in the sorted array equals the button's ButtonID.
            int id = Array.IndexOf(buttons, currentHoveredButton);
            currentHoveredButton.PlayFocusAnim();
            playPanelAnim(id);
            currentHoveredButtonID = id;
        
            // Every other button is unfocused, so at most one slot shows focus at a time.
            for (int i = 0; i < buttons.Length; i++)
            {
                if (i != id)
                {
                    buttons[i].DisableHover();
                }
            }
        }

        private void disableAllButtonsHovers()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].DisableHover();
            }
        }

        private void setButtonsInteractionActive(bool isActive)
        {
            foreach (var btn in buttons)
            {
                // Turning off each EventTrigger stops the slots' pointer, submit and select
                // handling.
                btn.GetEventTrigger.enabled = isActive;
            }

            if (isActive)
            {
                subscribeForEvents();
                // Reactivation reselects the last hovered slot, so its hover state and panel
                // animation come back.
                EventSystem.current.SetSelectedGameObject(buttons[currentHoveredButtonID].gameObject);
            }
            else
            {
                unsubscribeEvents();
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Polls once per frame. The callback runs only after the panel reaches DisabledPanelState,
        /// and never if a later lifecycle call stops this coroutine.
        /// </summary>
        private IEnumerator waitForDisabled(Action onScreenDisabled)
        {
            while (!panelContentAnim.GetCurrentAnimatorStateInfo(0).IsName("DisabledPanelState"))
            {
                yield return null;
            }

            if (onScreenDisabled != null)
            {
                onScreenDisabled();
            }
        }

        public void OpenChapterSelect()
        {
            // This screen is disabled while chapter select is shown, and the hovered slot index
            // goes into chapter select's opening context.
            Notify<OnMenuScreenEnableEvent>(new OnMenuScreenEnableEventContext(this, typeof(ChapterSelectScreenController), ScreensManager.PreviousScreenAction.SCREEN_DISABLE, new ChapterSelectScreenController.OpeningContext(this, currentHoveredButtonID)));
        }

        public void OnContinueClicked()
        {
            // The hovered slot index is sent as the chosen profile, and the selection is cleared
            // so that no slot stays focused.
            Notify<NewGameClickedEvent>(new ProfileSelectedEventContext(this, currentHoveredButtonID));
            EventSystem.current.SetSelectedGameObject(null);
        }

        void IScreenControllable.EnableScreen(EventContextBase extraOpeningContext)
        {
            // Stops a pending disable wait so that its callback cannot fire after the screen has
            // been enabled again.
            if (waitForDisablingCoroutine != null)
            {
                StopCoroutine(waitForDisablingCoroutine);
            }

            #region  Right content setup
            // Slots are refilled on every enable, so changes to the profiles show up.
            setupButtonSlots();
            #endregion

            currentCanvasGroup.Enable();
            // The EnableScreen trigger is set only when the panel is settled in a Disabled-tagged
            // state or is transitioning away from an Enabled-tagged one. Otherwise no extra
            // trigger is queued.
            if(panelContentAnim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") && !panelContentAnim.IsInTransition(0)
             || panelContentAnim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled") && panelContentAnim.IsInTransition(0))
            {
                panelContentAnim.SetTrigger("EnableScreen");
            }
            // The guard in subscribeForEvents makes the repeated subscription inside
            // setButtonsInteractionActive(true) a no-op.
            subscribeForEvents();
            setButtonsInteractionActive(true);
            buttonTipsCanvasGroup.Enable();
        }

        void IScreenControllable.DisableScreen(Action onScreenDisabled)
        {
            if (waitForDisablingCoroutine != null)
            {
                StopCoroutine(waitForDisablingCoroutine);
            }

            // Mirrors EnableScreen: DisableScreen is triggered only when the panel is settled in
            // an Enabled-tagged state or is transitioning away from a Disabled-tagged one.
            if(panelContentAnim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled") && !panelContentAnim.IsInTransition(0)
             || panelContentAnim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") && panelContentAnim.IsInTransition(0))
            {
                panelContentAnim.SetTrigger("DisableScreen");
            }
            EventSystem.current.SetSelectedGameObject(null);
            unsubscribeEvents();
            disableAllButtonsHovers();
            buttonTipsCanvasGroup.Disable();

            // onScreenDisabled is deferred until the animator reaches DisabledPanelState, not
            // called here.
            waitForDisablingCoroutine = StartCoroutine(waitForDisabled(onScreenDisabled));
        }

        void IScreenControllable.ShutDownScreen()
        {
            if (waitForDisablingCoroutine != null)
            {
                StopCoroutine(waitForDisablingCoroutine);
            }

            currentCanvasGroup.Disable();
            // Jumps to DisabledPanelState at time 0 immediately, with no wait and no callback.
            panelContentAnim.Play("DisabledPanelState", 0, 0);
            EventSystem.current.SetSelectedGameObject(null);
            unsubscribeEvents();
            disableAllButtonsHovers();
            buttonTipsCanvasGroup.Disable();
        }

        void IScreenControllable.TurnOnScreen()
        {
            if (waitForDisablingCoroutine != null)
            {
                StopCoroutine(waitForDisablingCoroutine);
            }

            #region  Right content setup
            setupButtonSlots();
            #endregion

            currentCanvasGroup.Enable();
            // Jumps to EnabledPanelState at time 0 instead of triggering the enable animation.
            panelContentAnim.Play("EnabledPanelState", 0, 0);
            subscribeForEvents();
            setButtonsInteractionActive(true);
            buttonTipsCanvasGroup.Enable();
        }

        void IScreenControllable.DisableFocus()
        {
            // Only hides the button tips; input, selection and the panel are left as they are.
            buttonTipsCanvasGroup.Disable();
        }
    }
}
