/*
 * Tracks which chapter button is hovered and keeps up/down navigation among the unlocked buttons.
 * Buttons are found among the children in Awake. InitButtons must then supply one lock flag per
 * button; it sets wrap-around navigation and stops locked buttons from taking pointer hovers.
 * Hovering a button plays its focus animation, raises OnButtonHovered with its index, and drops
 * hover on the other unlocked buttons. Leaving the current button clears the selection and raises
 * OnNoButtonHovered. While activity is enabled, vertical menu input with nothing selected picks
 * the first or last unlocked button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace GALDEVIO.UI
{
    public class ChapterSelectButtonsManager : MyBehaviour
    {
        /// <summary>
        /// Raised when the currently hovered button loses hover, after the selection has been
        /// cleared.
        /// </summary>
        public Action OnNoButtonHovered;

        /// <summary>
        /// Carries the hovered button's index in screenButtons, which follows child order.
        /// </summary>
        public Action<int> OnButtonHovered;

        [SerializeField]
        private TMP_FontAsset unfocusedButtonFontAsset;
        [SerializeField]
        private TMP_FontAsset focusedButtonFontAsset;

        /// <summary>
        /// Starts at 0, so before any hover, leaving button 0 counts as leaving the current button.
        /// </summary>
        private int currentHoveredButtonID;

        /// <summary>
        /// Kept in GetComponentsInChildren order; these indexes match isLockedArray.
        /// </summary>
        private ScreenButtonControllerBase[] screenButtons;

        /// <summary>
        /// Set by InitButtons and read by navigation, hover and input handling, so all of these
        /// expect InitButtons to have run first.
        /// </summary>
        private bool[] isLockedArray;

        public override void Awake()
        {
            base.Awake();

            screenButtons = gameObject.GetComponentsInChildren<ScreenButtonControllerBase>();
            foreach(var screenButton in screenButtons)
            {
                screenButton.OnButtonHoverDisabled += onButtonHoverDisabled;
                screenButton.OnButtonHovered += onButtonHovered;
            }
        }

        private void setupButtonsNavigation()
        {
            for(int cursor = 0; cursor < screenButtons.Length; ++cursor)
            {
                var currentButtonNavigation = new Navigation();
                currentButtonNavigation.mode = Navigation.Mode.Explicit;
                
                var previousID = getPreviousUnlockedID(cursor);
                // A locked button, or the only unlocked button, gets no up/down links.
                if(previousID == -1 || isLockedArray[cursor])
                {
                    currentButtonNavigation.selectOnDown = null;
                    currentButtonNavigation.selectOnUp = null;
                    screenButtons[cursor].GetButton().navigation = currentButtonNavigation;
                }
                else
                {
                    // Because previousID was found, at least one other unlocked button exists, so
                    // followingID is never -1 here. With locks [F,T,F,T], button 0 gets up = 2 and
                    // down = 2, and button 2 gets up = 0 and down = 0.
                    var followingID = getFollowingUnlockedID(cursor);

                    currentButtonNavigation.selectOnDown = screenButtons[followingID].GetButton();
                    currentButtonNavigation.selectOnUp = screenButtons[previousID].GetButton();
                    screenButtons[cursor].GetButton().navigation = currentButtonNavigation;
                }
            }
        }

        /// <summary>
        /// Walks backward with wrap-around, never testing fromID itself, and returns the first
        /// unlocked index or -1. With 4 buttons and locks [F,T,F,T], starting from 0 it tests 3 and
        /// then 2, and returns 2.
        /// </summary>
        private int getPreviousUnlockedID(int fromID)
        {
            for (int cursor = 1; cursor < isLockedArray.Length; ++cursor)
            {
                int testedID = (fromID + isLockedArray.Length - cursor) % isLockedArray.Length;
                if(!isLockedArray[testedID])
                    return testedID;
            }

            return -1;
        }

        /// <summary>
        /// Forward counterpart of the search above. With the same locks, starting from 0 it tests 1
        /// and then 2, and returns 2.
        /// </summary>
        private int getFollowingUnlockedID(int fromID)
        {
            for (int cursor = 1; cursor < isLockedArray.Length; ++cursor)
            {
                int testedID = (fromID + cursor) % isLockedArray.Length;
                if (!isLockedArray[testedID])
                    return testedID;
            }

            return -1;
        }

        public void InitButtons(bool[] isLockedArray)
        {
            // The array is kept by reference, and each of its indexes must exist in screenButtons.
            this.isLockedArray = isLockedArray;
            setupButtonsNavigation();

            for(int cursor = 0; cursor < isLockedArray.Length; ++cursor)
            {
                // Locked buttons stop receiving raycasts, so the pointer cannot hover them, and
                // their animators are stopped.
                screenButtons[cursor].GetButton().image.raycastTarget = !isLockedArray[cursor];
                screenButtons[cursor].GetAnimator.enabled = !isLockedArray[cursor];
            }
        }

        private void onButtonHovered(ScreenButtonControllerBase currentHoveredButton)
        {
            // Index is found by reference. Listeners receive it before currentHoveredButtonID is
            // updated.
            int hoveredButtonIndex = Array.IndexOf(screenButtons, currentHoveredButton);
            currentHoveredButton.PlayFocusAnim();

            OnButtonHovered?.Invoke(hoveredButtonIndex);

            currentHoveredButtonID = hoveredButtonIndex;
            // Only one unlocked button keeps hover; locked buttons are skipped because they cannot
            // be hovered.
            for(int cursor = 0; cursor < screenButtons.Length; ++cursor)
            {
                if(cursor != hoveredButtonIndex && !isLockedArray[cursor])
                    screenButtons[cursor].DisableHover();
            }
        }

        private void onButtonHoverDisabled(ScreenButtonControllerBase unhoveredButton)
        {
            // Clearing the selection only when the current button is left lets the next input pick
            // a button again through onInput; only then is no button hovered.
            if(screenButtons[currentHoveredButtonID].Equals(unhoveredButton))
            {
                EventSystem.current.SetSelectedGameObject(null);
                OnNoButtonHovered?.Invoke();
            }
        }

        private void subscribeForEvents()
        {
            // The guard keeps a single subscription when enabling is called more than once.
            if(!IsSubscribedToEvent<InputVerticalMenuEvent>())
                Subscribe<InputVerticalMenuEvent>(onInput);
        }

        private void unsubscribeEvents()
        {
            if (IsSubscribedToEvent<InputVerticalMenuEvent>())
                Unsubscribe<InputVerticalMenuEvent>(onInput);
        }

        private void onInput(EventContextBase context)
        {
            // Input picks a button only when nothing is selected; once a button is selected, its
            // navigation links take over.
            if(EventSystem.current.currentSelectedGameObject == null)
            {
                var inputContext = context as InputEventContext;
                if(inputContext.KeyDown)
                {
                    if(inputContext.FloatValue < 0f)
                    {
                        // Passing -1 makes the forward search start at index 0, so negative input
                        // picks the lowest-index unlocked button it finds.
                        var followingID = getFollowingUnlockedID(-1);
                        if(followingID != -1)
                        {
                            EventSystem.current.SetSelectedGameObject(screenButtons[followingID].gameObject);
                        }
                    }
                    else
                    {
                        // Searching backward from Length tests Length-1 down to 1 and never
                        // reaches index 0, so the next line falls back to 0. For example, 3
                        // buttons with locks [F,T,T] give 0.
                        var previousID = getPreviousUnlockedID(screenButtons.Length);
                        if (previousID == -1 && isLockedArray.Length > 0 && !isLockedArray[0])
                            previousID = 0;
                        if (previousID != -1)
                        {
                            EventSystem.current.SetSelectedGameObject(screenButtons[previousID].gameObject);
                        }
                    }
                }
            }
        }

        private void disableAllButtonsHovers()
        {
            for (int cursor = 0; cursor < screenButtons.Length; ++cursor)
            {
                screenButtons[cursor].DisableHover();
            }
        }

        /// <summary>
        /// Only starts listening for vertical menu input; the buttons must already be set up by
        /// InitButtons.
        /// </summary>
        public void EnableButtonsActivity()
        {
            subscribeForEvents();
        }

        public void DisableButtonsActivity()
        {
            // Clears the selection, stops input handling, and drops hover from every button,
            // locked ones included.
            EventSystem.current.SetSelectedGameObject(null);
            unsubscribeEvents();
            disableAllButtonsHovers();
        }
    }
}
