/*
 * Coordinates a screen's child button controllers, turning their events into index-based callbacks
 * and keeping only one button hovered. A button's ID is its position in the array found at Awake.
 * Subclasses decide input subscriptions and navigation. EnableButtonsActivity and
 * DisableButtonsActivity switch these on and off, and both clear the EventSystem selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GALDEVIO
{
    namespace UI
    {
        public abstract class ScreenButtonsManagerBase : MyBehaviour
        {
            public System.Action<int> OnButtonClicked;
            public System.Action OnNoButtonHovered;
            public System.Action<int> OnButtonHovered;

            /// <summary>
            /// Starts at 0, so before any hover the hover-disabled check compares against the first
            /// button.
            /// </summary>
            protected int currentHoveredButtonID;
            protected ScreenButtonControllerBase[] screenButtons;

            #region UnityLifecycle
            public override void Awake()
            {
                base.Awake();
                // The array order from GetComponentsInChildren fixes each button's ID; buttons on
                // children that are inactive at Awake are not collected.
                screenButtons = gameObject.GetComponentsInChildren<ScreenButtonControllerBase>();
                foreach (ScreenButtonControllerBase screenButton in screenButtons)
                {
                    screenButton.OnButtonHoverDisabled += onButtonHoverDisabled;
                    screenButton.OnButtonHovered += onButtonHovered;
                    screenButton.OnButtonClicked += onButtonClicked;
                }
            }
            #endregion

            #region ButtonHandlers
            private void onButtonClicked(ScreenButtonControllerBase button)
            {
                // IndexOf would give -1 for an unknown button, but only buttons from this array
                // are subscribed.
                int buttonID = System.Array.IndexOf(screenButtons, button);
                if (OnButtonClicked != null) OnButtonClicked(buttonID);
            }

            private void onButtonHovered(ScreenButtonControllerBase currentHoveredButton)
            {
                int currentHoveredButtonIndex = System.Array.IndexOf(screenButtons, currentHoveredButton);
                currentHoveredButton.PlayFocusAnim();
                if (OnButtonHovered != null) OnButtonHovered(currentHoveredButtonIndex);

                // Stored before the loop below: each DisableHover there raises
                // onButtonHoverDisabled, and with the new ID already in place those calls don't
                // clear the selection or report no hover.
                currentHoveredButtonID = currentHoveredButtonIndex;
                for (int i = 0; i < screenButtons.Length; ++i)
                {
                    if (i != currentHoveredButtonIndex)
                        screenButtons[i].DisableHover();
                }
            }

            private void onButtonHoverDisabled(ScreenButtonControllerBase unhoveredButton)
            {
                // Clears selection and reports no hover only when the button losing hover is the
                // current one, so a switch between buttons keeps the new selection.
                if (screenButtons[currentHoveredButtonID].Equals(unhoveredButton))
                {
                    EventSystem.current.SetSelectedGameObject(null);

                    if (OnNoButtonHovered != null)
                        OnNoButtonHovered();
                }
            }
            #endregion

            private void disableAllButtonsHovers()
            {
                // Calls DisableHover on every button, so the current one also reports no hover if
                // its Button is enabled.
                for (int i = 0; i < screenButtons.Length; ++i)
                {
                    screenButtons[i].DisableHover();
                }
            }

            #region ButtonControllerInterface
            public void EnableButtonsActivity()
            {
                EventSystem.current.SetSelectedGameObject(null);
                    setupButtonsNavigation();
                subscribeForEvents();
            }

            public void DisableButtonsActivity()
            {
                EventSystem.current.SetSelectedGameObject(null);
                unsubscribeEvents();
                disableAllButtonsHovers();
            }

            abstract protected void subscribeForEvents();
            abstract protected void unsubscribeEvents();
            abstract protected void setupButtonsNavigation();
            #endregion
        }
    }
}
