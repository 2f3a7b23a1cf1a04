/*
 * Builds wrap-around grid navigation for screen buttons stored row by row in one array, using
 * itemRowsCount as the index step between vertically neighbouring buttons. When nothing is
 * selected, the first vertical or horizontal key press selects an enabled button found by scanning
 * the array from a fixed starting point. The neighbour methods are virtual, so a subclass can
 * change the grid shape while setupButtonsNavigation stays unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class UniformGridScreenButtonsManager : ScreenButtonsManagerBase
    {
        /// <summary>
        /// Set in the Inspector. It must not be negative or larger than screenButtons.Length,
        /// because getUpID or getDownID would otherwise produce a negative index.
        /// </summary>
        [SerializeField] protected int itemRowsCount;

        protected override void setupButtonsNavigation()
        {
            // With 8 buttons and itemRowsCount 4, button 1 links up to (1 - 4 + 8) % 8 = 5, down
            // to 5, right to 2 and left to 0. Button 3 links right to 4, wrapping into the next
            // row, and button 0 links left to 7.
            for(int i=0; i<screenButtons.Length; ++i)
            {
                Navigation newNavigation = new Navigation();
                newNavigation.mode = Navigation.Mode.Explicit;
                newNavigation.selectOnDown = screenButtons[getDownID(i)].GetButton();
                newNavigation.selectOnUp = screenButtons[getUpID(i)].GetButton();
                newNavigation.selectOnRight = screenButtons[getRightID(i)].GetButton();
                newNavigation.selectOnLeft = screenButtons[getLeftID(i)].GetButton();
                screenButtons[i].GetButton().navigation = newNavigation;
            }
        }

        protected virtual int getUpID(int fromID)
        {
            return (fromID - itemRowsCount + screenButtons.Length) % screenButtons.Length;
        }

        protected virtual int getDownID(int fromID)
        {
            return (fromID + itemRowsCount) % screenButtons.Length;
        }

        protected virtual int getRightID(int fromID)
        {
            return (fromID + 1) % screenButtons.Length;
        }

        protected virtual int getLeftID(int fromID)
        {
            return (fromID - 1 + screenButtons.Length) % screenButtons.Length;
        }

        protected override void subscribeForEvents()
        {
            // Each subscription is checked first so repeated calls do not register a handler
            // twice.
            if (!IsSubscribedToEvent<InputMementoScreenVertical>())
            {
                Subscribe<InputMementoScreenVertical>(onVerticalInput);
            }
            if (!IsSubscribedToEvent<InputMementoScreenHorizontal>())
            {
                Subscribe<InputMementoScreenHorizontal>(onHorizontalInput);
            }
        }

        protected override void unsubscribeEvents()
        {
            if(IsSubscribedToEvent<InputMementoScreenVertical>())
            {
                Unsubscribe<InputMementoScreenVertical>(onVerticalInput);
            }
            if(IsSubscribedToEvent<InputMementoScreenHorizontal>())
            {
                Unsubscribe<InputMementoScreenHorizontal>(onHorizontalInput);
            }
        }

        private void onVerticalInput(EventContextBase context)
        {
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                InputEventContext inputContext = context as InputEventContext;
                if(inputContext.KeyDown)
                {
                    // A negative value selects the first enabled button from index 0; any other
                    // value starts the scan at index itemRowsCount.
                    if(inputContext.FloatValue < 0.0f)
                    {
                        GameObject go = getEnabledButtonGOFromUp();
                        if(go != null)
                        {
                            EventSystem.current.SetSelectedGameObject(go);
                        }
                    }
                    else
                    {
                        GameObject go = getEnabledButtonGOFromDown();
                        if(go != null)
                        {
                            EventSystem.current.SetSelectedGameObject(go);
                        }
                    }
                }
            }
        }

        private void onHorizontalInput(EventContextBase context)
        {
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                InputEventContext inputContext = context as InputEventContext;
                if (inputContext.KeyDown)
                {
                    // A negative value scans backward from the last button; any other value scans
                    // forward from index 0.
                    if (inputContext.FloatValue < 0.0f)
                    {
                        GameObject go = getEnabledButtonGOFromRight();
                        if (go != null)
                        {
                            EventSystem.current.SetSelectedGameObject(go);
                        }
                    }
                    else
                    {
                        GameObject go = getEnabledButtonGOFromLeft();
                        if (go != null)
                        {
                            EventSystem.current.SetSelectedGameObject(go);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first enabled button, scanning from index 0, or null when none is enabled.
        /// On null the handlers leave the selection empty.
        /// </summary>
        private GameObject getEnabledButtonGOFromUp()
        {
            for(int i = 0; i < screenButtons.Length; ++i)
            {
                if(screenButtons[i].IsEnabled)
                {
                    return screenButtons[i].gameObject;
                }
            }
            return null;
        }

        private GameObject getEnabledButtonGOFromDown()
        {
            for (int i = 0; i < screenButtons.Length; ++i)
            {
                // The scan starts at itemRowsCount and wraps: with 8 buttons and itemRowsCount 4,
                // the indexes checked are 4, 5, 6, 7, 0, 1, 2, 3.
                int index = (itemRowsCount + i) % screenButtons.Length;
                if (screenButtons[index].IsEnabled)
                {
                    return screenButtons[index].gameObject;
                }
            }
            return null;
        }

        private GameObject getEnabledButtonGOFromRight()
        {
            // Scans backward, so the enabled button with the highest index is returned.
            for (int i = screenButtons.Length - 1; i >=0; --i)
            {
                if (screenButtons[i].IsEnabled)
                {
                    return screenButtons[i].gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as getEnabledButtonGOFromUp: the first enabled button from index 0, or null.
        /// </summary>
        private GameObject getEnabledButtonGOFromLeft()
        {
            for (int i = 0; i < screenButtons.Length; ++i)
            {
                if (screenButtons[i].IsEnabled)
                {
                    return screenButtons[i].gameObject;
                }
            }
            return null;
        }
    }
}
