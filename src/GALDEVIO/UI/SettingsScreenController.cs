/*
 * Drives the settings panel as a two-column grid of SettingsUITabElement entries, operated by menu
 * input events. Awake splits the child elements into a left and a right column, and Start focuses
 * the top-left entry in selecting mode. Confirm input switches between selecting, where arrow
 * input moves the focus with wrap-around, and adjusting, where horizontal input goes to the
 * focused element and vertical input is ignored. The IScreenControllable methods show or hide the
 * panel through its CanvasGroup and Animator, and listen for input only while the panel is shown.
 * DisableScreen waits for the animator to reach its disabled state before it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CanvasGroupExtension;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GALDEVIO.UI
{
    public class SettingsScreenController : MyBehaviour, IScreenControllable
    {
        /// <summary>
        /// Enabled and disabled through the CanvasGroupExtension methods when the screen is shown
        /// or hidden.
        /// </summary>
        private CanvasGroup currentCanvasGroup;

        /// <summary>
        /// Jagged array: index 0 is the left column and index 1 is the right, and the two columns
        /// can differ in length.
        /// </summary>
        private SettingsUITabElement[][] settingElements;

        /// <summary>
        /// Focus coordinates into settingElements; the navigation methods keep the row within the
        /// focused column's length.
        /// </summary>
        private int currentFocusedColumnID = 0;
        private int currentFocusedRowID = 0;

        enum SettingsMode { SELECTING, ADJUSTING }
        /// <summary>
        /// SELECTING moves the focus and ADJUSTING sends horizontal input to the focused element;
        /// toggleControllMode relies on these two having the values 0 and 1.
        /// </summary>
        private SettingsMode currentSettingsMode;

        private SettingsButtonTipsController buttonTipsController;

        private Animator screenAnim;

        /// <summary>
        /// Handle of the running waitForDisabled coroutine; it is stopped before any new show or
        /// hide, so only one wait runs at a time.
        /// </summary>
        private Coroutine waitForDisabledCoroutine;

        bool IScreenControllable.IsScreenDisabled
        {
            // True only while layer 0 is in the state named DisabledSettingsPanel, which is the
            // same check that waitForDisabled polls.
            get { return screenAnim.GetCurrentAnimatorStateInfo(0).IsName("DisabledSettingsPanel"); }
        }

        /// <summary>
        /// Components are cached and the columns are built here, so Start finds settingElements
        /// ready when it indexes it.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            screenAnim = gameObject.GetComponent<Animator>();
            buttonTipsController = gameObject.GetComponent<SettingsButtonTipsController>();
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            setupSettingElementsArray();
        }

        public override void Start()
        {
            base.Start();

            // sets default controlls mode to select
            currentSettingsMode = SettingsMode.SELECTING;
            buttonTipsController.EnableSelectButtons();

            // sets first setting item on settings screen as focuced
            currentFocusedColumnID = 0;
            currentFocusedRowID = 0;
            // Requires the left column to hold at least one element, because [0][0] is indexed.
            setSettingElementFocus(currentFocusedColumnID, currentFocusedRowID);
        }

        /// <summary>
        /// Splits the children in hierarchy order. Every element up to and including the one that
        /// has VoiceVolumeSetting goes to the left column, and the rest go to the right. For
        /// example, children A, B, Voice, C, D give left [A, B, Voice] and right [C, D]. Without a
        /// VoiceVolumeSetting, the right column stays empty.
        /// </summary>
        private void setupSettingElementsArray()
        {
            SettingsUITabElement[] fetchedElements = gameObject.GetComponentsInChildren<SettingsUITabElement>();
            List<SettingsUITabElement> leftSideElemsList = new List<SettingsUITabElement>();
            List<SettingsUITabElement> rightSideElemsList = new List<SettingsUITabElement>();
            bool leftSideFilling = true;

            foreach (SettingsUITabElement elem in fetchedElements)
            {
                if (leftSideFilling)
                {
                    if (elem.gameObject.GetComponent<VoiceVolumeSetting>() != null)
                        leftSideFilling = false;

                    leftSideElemsList.Add(elem);
                }
                else
                {
                    rightSideElemsList.Add(elem);
                }
            }

            settingElements = new SettingsUITabElement[2][];
            settingElements[0] = leftSideElemsList.ToArray();
            settingElements[1] = rightSideElemsList.ToArray();
        }

        /// <summary>
        /// Goes through every element, so only the one at (columnID, rowID) ends up focused and
        /// every other one is unfocused.
        /// </summary>
        private void setSettingElementFocus(int columnID, int rowID)
        {
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < settingElements[i].Length; j++)
                {
                    if (i == columnID && j == rowID)
                        settingElements[i][j].EnableTabFocus();
                    else
                        settingElements[i][j].DisableTabFocus();
                }
            }
        }
        
        /// <summary>
        /// The checks stop repeated EnableScreen or TurnOnScreen calls from registering a handler
        /// twice.
        /// </summary>
        private void subscribeEvents()
        {
            if (!IsSubscribedToEvent<InputConfirmMenuEvent>())
                Subscribe<InputConfirmMenuEvent>(onConfirm);

            if (!IsSubscribedToEvent<InputVerticalMenuEvent>())
                Subscribe<InputVerticalMenuEvent>(onVerticalInput);

            if (!IsSubscribedToEvent<InputHorizontalMenuEvent>())
                Subscribe<InputHorizontalMenuEvent>(onHorizontalInput);
        }

        private void unsubscribeEvents()
        {
            if (IsSubscribedToEvent<InputConfirmMenuEvent>())
                Unsubscribe<InputConfirmMenuEvent>(onConfirm);

            if (IsSubscribedToEvent<InputVerticalMenuEvent>())
                Unsubscribe<InputVerticalMenuEvent>(onVerticalInput);

            if (IsSubscribedToEvent<InputHorizontalMenuEvent>())
                Unsubscribe<InputHorizontalMenuEvent>(onHorizontalInput);
        }

        /// <summary>
        /// Confirm only switches the mode; values change through horizontal input while adjusting.
        /// </summary>
        private void onConfirm(EventContextBase context)
        {
            toggleControllMode();
        }

        private void onHorizontalInput(EventContextBase context)
        {
            // Acts only when the EventSystem has no selected object, and only on key-down; a
            // negative value means left, and zero or above means right.
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                InputEventContext keyContext = context as InputEventContext;
                if (keyContext.KeyDown)
                {
                    if (keyContext.FloatValue < 0.0f)
                    {
                        if (currentSettingsMode == SettingsMode.SELECTING)
                            navigateLeft();
                        else
                            settingElements[currentFocusedColumnID][currentFocusedRowID].OnLeftButtonClicked();
                    }
                    else
                    {
                        if (currentSettingsMode == SettingsMode.SELECTING)
                            navigateRight();
                        else
                            settingElements[currentFocusedColumnID][currentFocusedRowID].OnRightButtonClicked();
                    }
                }
            }
        }

        private void onVerticalInput(EventContextBase context)
        {
            // Rows stay fixed while a value is being adjusted.
            if (currentSettingsMode == SettingsMode.ADJUSTING)
                return;

            if (EventSystem.current.currentSelectedGameObject == null)
            {
                InputEventContext keyContext = context as InputEventContext;
                if (keyContext.KeyDown)
                {
                    // A negative value moves the focus down and any other value moves it up.
                    if (keyContext.FloatValue < 0.0f)
                        navigateDown();
                    else
                        navigateUp();
                }
            }
        }

        private int getColumnElementsCount(int columnID)
        {
            return settingElements[columnID].Length;
        }

        /// <summary>
        /// With two columns, 1 wraps to 0. The row is clamped to the new column's last index, so
        /// row 6 moving into a 4-element column becomes 3.
        /// </summary>
        private void navigateRight()
        {
            currentFocusedColumnID = (currentFocusedColumnID + 1) % 2;
            currentFocusedRowID = Mathf.Clamp(currentFocusedRowID, 0, getColumnElementsCount(currentFocusedColumnID) - 1);
            setSettingElementFocus(currentFocusedColumnID, currentFocusedRowID);
        }

        /// <summary>
        /// Decrements, then wraps: from column 0 the result -1 becomes 2 + -1 = 1, and from column
        /// 1 it becomes 0.
        /// </summary>
        private void navigateLeft()
        {
            currentFocusedColumnID--;
            if (currentFocusedColumnID < 0)
                currentFocusedColumnID = 2 + currentFocusedColumnID;
            else
                currentFocusedColumnID %= 2;

            currentFocusedRowID = Mathf.Clamp(currentFocusedRowID, 0, getColumnElementsCount(currentFocusedColumnID) - 1);
            setSettingElementFocus(currentFocusedColumnID, currentFocusedRowID);
        }

        /// <summary>
        /// Wraps to the bottom: with 5 rows, row 0 becomes -1 and then 5 + -1 = 4; in any other
        /// case the modulo leaves the decremented row unchanged.
        /// </summary>
        private void navigateUp()
        {
            currentFocusedRowID--;
            if (currentFocusedRowID < 0)
            {
                Debug.Log(true);
                currentFocusedRowID = getColumnElementsCount(currentFocusedColumnID) + currentFocusedRowID;
            }
            else
                currentFocusedRowID %= getColumnElementsCount(currentFocusedColumnID);
            
            setSettingElementFocus(currentFocusedColumnID, currentFocusedRowID);
        }

        private void navigateDown()
        {
            // Wraps past the end: with 5 rows, row 4 becomes (4 + 1) % 5 = 0.
            currentFocusedRowID = (currentFocusedRowID + 1) % getColumnElementsCount(currentFocusedColumnID);
            setSettingElementFocus(currentFocusedColumnID, currentFocusedRowID);
        }

        /// <summary>
        /// Adding one modulo 2 to the enum value alternates between SELECTING and ADJUSTING, and
        /// the hints shown follow the new mode.
        /// </summary>
        private void toggleControllMode()
        {
            currentSettingsMode = (SettingsMode)(((int)currentSettingsMode + 1) % 2);
            
            if (currentSettingsMode == SettingsMode.ADJUSTING)
                buttonTipsController.EnableAdjustButtons();
            else
                buttonTipsController.EnableSelectButtons();
        }

        /// <summary>
        /// Called on hide, so the screen reopens in selecting mode with the navigation hints shown.
        /// </summary>
        private void resetControlMode()
        {
            currentSettingsMode = SettingsMode.SELECTING;
            buttonTipsController.EnableSelectButtons();
        }

        /// <summary>
        /// Polls once per frame until layer 0 reports the DisabledSettingsPanel state, then runs
        /// the callback if it is not null.
        /// </summary>
        private IEnumerator waitForDisabled(Action onScreenDisabled)
        {
            while (!screenAnim.GetCurrentAnimatorStateInfo(0).IsName("DisabledSettingsPanel"))
                yield return null;

            if(onScreenDisabled != null)
                onScreenDisabled();
        }

        /// <summary>
        /// Stops a pending hide, so its callback cannot disable the canvas group after the screen
        /// has been shown again.
        /// </summary>
        void IScreenControllable.EnableScreen(EventContextBase extraOpeningContext)
        {
            if (waitForDisabledCoroutine != null)
                StopCoroutine(waitForDisabledCoroutine);

            currentCanvasGroup.Enable();

            subscribeEvents();

            // Input is live as soon as this runs, before the enable animation has played.
            screenAnim.SetTrigger("EnableScreen");
        }

        void IScreenControllable.DisableScreen(Action onScreenDisabled)
        {
            if(waitForDisabledCoroutine != null)
                StopCoroutine(waitForDisabledCoroutine);

            // The trigger is set only when the current state is tagged Enabled and no transition
            // is running, or when the animator is moving away from a state tagged Disabled.
            if(screenAnim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled") && !screenAnim.IsInTransition(0) || screenAnim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") && screenAnim.IsInTransition(0))
                screenAnim.SetTrigger("DisableScreen");

            // Input stops at once, before the hide animation ends.
            unsubscribeEvents();

            // Once the panel reaches DisabledSettingsPanel, the canvas group is disabled, the mode
            // is reset, and the caller's callback runs.
            waitForDisabledCoroutine = StartCoroutine(waitForDisabled(() => {
                currentCanvasGroup.Disable();
                resetControlMode();

                onScreenDisabled();
            }));
        }

        /// <summary>
        /// Hides at once without animation: layer 0 jumps straight to the start of
        /// DisabledSettingsPanel.
        /// </summary>
        void IScreenControllable.ShutDownScreen()
        {
            currentCanvasGroup.Disable();

            unsubscribeEvents();

            resetControlMode();

            screenAnim.Play("DisabledSettingsPanel", 0, 0.0f);
        }

        /// <summary>
        /// Shows at once: the counterpart to ShutDownScreen, jumping to EnabledSettingsPanel with
        /// no transition.
        /// </summary>
        void IScreenControllable.TurnOnScreen()
        {
            currentCanvasGroup.Enable();

            subscribeEvents();

            screenAnim.Play("EnabledSettingsPanel", 0, 0.0f);
        }

        /// <summary>
        /// Has no effect for this screen.
        /// </summary>
        void IScreenControllable.DisableFocus()
        {
            
        }
    }
}
