/*
 * Builds explicit navigation for a grid of memento buttons, enabling each button only when the
 * current profile has the matching memento. Buttons are all enabled or disabled first. Each
 * enabled button then gets up, down, left and right links found by stepping through the flat
 * button array with wraparound and skipping disabled buttons. Disabled buttons get default
 * navigation.
 */
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class MementoButtonsGridManager : UniformGridScreenButtonsManager
    {
        #region Class API
        protected override void setupButtonsNavigation()
        {
            RequestProfileEventContext requestProfile = new RequestProfileEventContext(this);
            Notify<CurrentProfileRequestEvent>(requestProfile);

            for(int i = 0; i < screenButtons.Length; i++)
            {
                // Button i maps to the tag at the same index in
                // MementoScreenController.CollectibleTagsSequence, so that sequence needs at least
                // as many entries as there are buttons.
                screenButtons[i].SetEnabled(requestProfile.Profile.Mementos[MementoScreenController.CollectibleTagsSequence[i]]);
            }

            // A second pass, because the neighbour searches read IsEnabled on every button and
            // need the first pass finished.
            for (int i = 0; i < screenButtons.Length; i++)
            {
                if (screenButtons[i].IsEnabled)
                {
                    Navigation customNav = new Navigation();
                    customNav.mode = Navigation.Mode.Explicit;
                    customNav.selectOnDown = screenButtons[getDownID(i)].GetButton();
                    customNav.selectOnUp = screenButtons[getUpID(i)].GetButton();
                    customNav.selectOnRight = screenButtons[getRightID(i)].GetButton();
                    customNav.selectOnLeft = screenButtons[getLeftID(i)].GetButton();

                    screenButtons[i].GetButton().navigation = customNav;
                }
                else
                {
                    // Disabled buttons get a default Navigation value instead of explicit links.
                    screenButtons[i].GetButton().navigation = default;
                }
            }
        }

        protected override int getUpID(int fromID)
        {
            int nextID = fromID;

            do
            {
                // Steps back by itemRowsCount, adding the length so the remainder stays
                // non-negative: with 12 buttons and a step of 4, ID 1 goes to 9. Only enabled
                // buttons are searched from, so the loop ends at the latest back on the starting
                // button.
                nextID = (nextID - itemRowsCount + screenButtons.Length) % screenButtons.Length;
            } while (!screenButtons[nextID].IsEnabled);

            return nextID;
        }

        protected override int getDownID(int fromID)
        {
            int nextID = fromID;

            do
            {
                // Example with 12 buttons and a step of 4: from 10, (10 + 4) % 12 gives 2.
                nextID = (nextID + itemRowsCount) % screenButtons.Length;
            } while (!screenButtons[nextID].IsEnabled);

            return nextID;
        }

        protected override int getRightID(int fromID)
        {
            int nextID = fromID;
            do
            {
                // Right from the last button wraps to index 0; the left search adds the length so
                // index 0 wraps to the last button.
                nextID = (nextID + 1) % screenButtons.Length;
            } while (!screenButtons[nextID].IsEnabled);

            return nextID;
        }

        protected override int getLeftID(int fromID)
        {
            int nextID = fromID;
            do
            {
                nextID = (nextID - 1 + screenButtons.Length) % screenButtons.Length;
            } while (!screenButtons[nextID].IsEnabled);

            return nextID;
        }
        #endregion
    }
}
