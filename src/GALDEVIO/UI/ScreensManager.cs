using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class ScreensManager
    {
        public enum PreviousScreenAction
        {
            SCREEN_DISABLE,
            SCREEN_SHUTDOWN,
            SCREEN_ENABLED
        }

        IScreenControllable[] availableScreens;

        Stack<IScreenControllable> currentScreensStack = new Stack<IScreenControllable>();
        /// <summary>
        /// This returns null on an empty stack instead of letting Peek throw.
        /// </summary>
        public IScreenControllable GetCurrentActiveScreen { get { return (currentScreensStack.Count == 0) ? null : currentScreensStack.Peek(); } }
        public int GetScreensCount { get { return currentScreensStack.Count; } }

        public ScreensManager(IScreenControllable[] availableScreens)
        {
            this.availableScreens = availableScreens;
        }
        
        /// <summary>
        /// <para>Enable the specified screen, disabling the previous one at the same time. 
        /// The screen has to be contained in the array of screens, otherwise an error will be showed.</para>
        /// <para>extraOpeningContext controls the screen to open in a certain part, for example, object gathered in the arsenal screen.</para>
        /// <para>screenID is used when there are more than one screen of the same class, since that the greedy algorithm is static. 
        /// By default, it's 0, which means it's the first one in the list.</para>
        /// </summary>
        public void EnableScreen(Type screenToEnableType, EventContextBase extraOpeningContext, int screenID, 
            PreviousScreenAction previousScreenAction = PreviousScreenAction.SCREEN_DISABLE)
        {
            internalScreenEnable(screenToEnableType, previousScreenAction, extraOpeningContext, screenID);
        }

        /// <summary>
        /// <para>Enable the specified screen, disabling the previous one at the same time. 
        /// The screen has to be contained in the array of screens, otherwise an error will be showed.</para>
        /// <para>extraOpeningContext controls the screen to open in a certain part, for example, object gathered in the arsenal screen.</para>
        /// <para>screenID is used when there are more than one screen of the same class, since that the greedy algorithm is static. 
        /// By default, it's 0, which means it's the first one in the list. </para>
        /// </summary>
        public void EnableScreen<T>(EventContextBase extraOpeningContext, int screenID,
            PreviousScreenAction previousScreenAction = PreviousScreenAction.SCREEN_DISABLE) where T : IScreenControllable
        {
            internalScreenEnable(typeof(T), previousScreenAction, extraOpeningContext, screenID);
        }

        IScreenControllable getScreenToEnable(Type screenToEnableType, int screenID)
        {
            IScreenControllable screen = null;

            // A negative screenID means the first screen of the type. Otherwise it is an index
            // among screens of that type.
            if (screenID < 0)
            {
                screen = availableScreens.FirstOrDefault(availableScreen => screenToEnableType.IsInstanceOfType(availableScreen));
            }
            else
            {
                IScreenControllable[] screens = availableScreens.Where(availableScreen => screenToEnableType.IsInstanceOfType(availableScreen)).ToArray();

                if (screens.Length > screenID)
                {
                    screen = screens[screenID];
                }
                else
                {
                    Debug.LogError("screen index out of range!");
                }
            }

            return screen;
        }

        /// <summary>
        /// Screens are popped and shut down until the one below is disabled. The last one popped is
        /// pushed back and shut down, so it stays on the stack. The stack must not be empty.
        /// </summary>
        void shutDownAllEnabledScreens()
        {
            IScreenControllable lastScreen = currentScreensStack.Pop();
 
            while (currentScreensStack.Count != 0 && !currentScreensStack.Peek().IsScreenDisabled)
            {
                lastScreen.ShutDownScreen();

                lastScreen = currentScreensStack.Pop();
            }

            currentScreensStack.Push(lastScreen);

            lastScreen.ShutDownScreen();
        }

        /// <summary>
        /// This does the same as shutDownAllEnabledScreens, but the bottom screen gets an animated
        /// DisableScreen, and the new screen is enabled from its callback.
        /// </summary>
        void disableAllEnabledScreens(Action onDisabled)
        {
            IScreenControllable lastScreen = currentScreensStack.Pop();
        
            while (currentScreensStack.Count != 0 && !currentScreensStack.Peek().IsScreenDisabled)
            {
                lastScreen.ShutDownScreen();

                lastScreen = currentScreensStack.Pop();
            }

            currentScreensStack.Push(lastScreen);

            lastScreen.DisableScreen(onDisabled);
        }

        void internalScreenEnable(Type screenToEnableType, PreviousScreenAction previousScreenAction, 
            EventContextBase extraOpeningContext, int screenID)
        {
            IScreenControllable screenToEnable = getScreenToEnable(screenToEnableType, screenID);  

            if (screenToEnable != null)
            {
                switch (previousScreenAction)
                {
                    case PreviousScreenAction.SCREEN_DISABLE:
                    case PreviousScreenAction.SCREEN_SHUTDOWN:
                        if (GetCurrentActiveScreen != null)
                        { 
                            if (previousScreenAction == PreviousScreenAction.SCREEN_DISABLE)
                                disableAllEnabledScreens(() => screenToEnable.EnableScreen(extraOpeningContext));
                            else
                            {
                                shutDownAllEnabledScreens();
                                screenToEnable.EnableScreen(extraOpeningContext);
                            }
                        }
                        else
                        {
                            screenToEnable.EnableScreen(extraOpeningContext);
                        }

                        break;
                    case PreviousScreenAction.SCREEN_ENABLED:
                        // This assumes a screen is already on the stack; Peek throws when it is
                        // empty. The previous screen keeps running and only loses focus.
                        currentScreensStack.Peek().DisableFocus();
                        screenToEnable.EnableScreen(extraOpeningContext);
                        break;

                }
                        
                // The new screen is pushed straight away, even while it is still waiting on the
                // previous screen's disable callback.
                currentScreensStack.Push(screenToEnable);
            }
            else
            {
                Debug.LogError("Screen is not available!!");
            }
        }

        /// <summary>
        /// Disables current screen and shows previous one in the stack.
        /// Please note that the previous screen is expected to be in an enabled state. Otherwise, not everything could be shown completely.
        /// </summary>
        public void PreviousScreen()
        {
            if (currentScreensStack.Count > 1)
            {
                IScreenControllable currentScreen = currentScreensStack.Pop();
                // The screen underneath is enabled again only after the current one finishes
                // disabling, and gets a null context.
                currentScreen.DisableScreen(() => currentScreensStack.Peek().EnableScreen(null));
            }
        }

        /// <summary>
        /// <para>Clears all screens and shuts all the enabled ones down. </para>
        /// <para>You should ensure calling at least one screen's enable method after calling this method, otherwise
        /// the screens after will be fully disabled.</para>
        /// </summary>
        public void ShutDownAllScreens()
        {
            // Clearing the stack first means the shutdown never has to walk it.
            currentScreensStack.Clear();

            foreach (IScreenControllable screen in availableScreens)
                screen.ShutDownScreen();
        }
    }
}
