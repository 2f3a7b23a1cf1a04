/*
 * Sets up wrap-around navigation for a single row or column of screen buttons. When no UI element
 * is selected, the first directional key press picks one end of the list. The serialized
 * screenNavigation value decides both which input event is subscribed and which Navigation links
 * are built.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class TwoDirectionScreenButtonsManager: ScreenButtonsManagerBase
    {
        public enum ScreenNavigation
        {
            VERTICAL,
            HORIZONTAL
        }

        [SerializeField] ScreenNavigation screenNavigation;

        /// <summary>
        /// IsSubscribedToEvent is checked first so a repeated call does not register onInput twice.
        /// Only the event for the chosen axis is listened to.
        /// </summary>
        protected override void subscribeForEvents()
        {
            switch (screenNavigation)
            {
                case ScreenNavigation.VERTICAL:
                    if (!IsSubscribedToEvent<InputVerticalMenuEvent>())
                    {
                        Subscribe<InputVerticalMenuEvent>(onInput);
                    }
                    break;

                case ScreenNavigation.HORIZONTAL:
                    if (!IsSubscribedToEvent<InputHorizontalMenuEvent>())
                    {
                        Subscribe<InputHorizontalMenuEvent>(onInput);
                    }
                    break;
            }
        }

        protected override void unsubscribeEvents()
        {
            switch (screenNavigation)
            {
                case ScreenNavigation.VERTICAL:
                    if (IsSubscribedToEvent<InputVerticalMenuEvent>())
                    {
                        Unsubscribe<InputVerticalMenuEvent>(onInput);
                    }
                    break;

                case ScreenNavigation.HORIZONTAL:
                    if (IsSubscribedToEvent<InputHorizontalMenuEvent>())
                    {
                        Unsubscribe<InputHorizontalMenuEvent>(onInput);
                    }
                    break;
            }
        }

        private void onInput(EventContextBase context)
        {
            // Input matters here only while nothing is selected; once a button is selected, the
            // explicit Navigation links built below move the selection.
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                InputEventContext inputContext = context as InputEventContext;
                if (inputContext.KeyDown)
                {
                    // Picks an end of the list by the sign of the value. With four buttons, a
                    // vertical value of -1 selects screenButtons[0] and +1 selects
                    // screenButtons[3], while horizontal is the reverse. A value of exactly 0
                    // counts as positive.
                    if (inputContext.FloatValue < 0)
                    {
                        EventSystem.current.SetSelectedGameObject(screenNavigation == ScreenNavigation.VERTICAL ? screenButtons[0].gameObject : screenButtons[screenButtons.Length - 1].gameObject);
                    }
                    else
                    {
                        EventSystem.current.SetSelectedGameObject(screenNavigation == ScreenNavigation.VERTICAL ? screenButtons[screenButtons.Length - 1].gameObject : screenButtons[0].gameObject);
                    }
                }
            }
        }

        protected override void setupButtonsNavigation()
        {
            // Each button links to its neighbours with wrap-around. With three vertical buttons,
            // button 0 goes down to 1 and up to (0 - 1 + 3) % 3 = 2; adding Length before % keeps
            // the index from going negative.
            for (int i = 0; i < screenButtons.Length; ++i)
            {
                Navigation newNavigation = new Navigation();
                newNavigation.mode = Navigation.Mode.Explicit;
                if (screenNavigation == ScreenNavigation.VERTICAL)
                {
                    newNavigation.selectOnDown = screenButtons[(i + 1) % screenButtons.Length].GetButton();
                    newNavigation.selectOnUp = screenButtons[(i - 1 + screenButtons.Length) % screenButtons.Length].GetButton();
                }
                else
                {
                    newNavigation.selectOnRight = screenButtons[(i + 1) % screenButtons.Length].GetButton();
                    newNavigation.selectOnLeft = screenButtons[(i - 1 + screenButtons.Length) % screenButtons.Length].GetButton();
                }
                screenButtons[i].GetButton().navigation = newNavigation;
            }
        }
    }
}
