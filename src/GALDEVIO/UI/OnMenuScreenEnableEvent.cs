using UnityEngine;
using System;
namespace GALDEVIO.UI
{
    /// <summary>
    /// WARNING: Don't use this event, unless reconsidering its implementation!
    /// Notification event that acts as a sinle entry method to access the given menu screens of the game.
    /// </summary>
    public class OnMenuScreenEnableEvent : EventBase { }

    /// <summary>
    /// EventContext implementation <see cref="OnMenuScreenEnableEvent"/>, holds which screen if to be enabled out of all the ones defined in the <see cref="ScreensManager"/> class.
    /// </summary>
    public class OnMenuScreenEnableEventContext : EventContextBase
    {
        public readonly Type ScreenToEnable;
        public readonly ScreensManager.PreviousScreenAction PreviousScreenAction;
        /// <summary>
        /// Never assigned in the constructor, so it always stays false.
        /// </summary>
        public readonly bool ShouldDisablePreviousScreen;
        public readonly int ScreenID;
        /// <summary>
        /// Optional extra context handed on to the opened screen; null when not given.
        /// </summary>
        public readonly EventContextBase ExtraOpeningContext;

        /// <summary>
        /// screenID defaults to -1 when no specific screen instance is meant.
        /// </summary>
        public OnMenuScreenEnableEventContext(MyBehaviour eventSource, Type screenToEnable,
            ScreensManager.PreviousScreenAction previousScreenAction, EventContextBase extraOpeningContext = null,
            int screenID = -1)
            : base(eventSource)
        {
            ScreenToEnable = screenToEnable;
            PreviousScreenAction = previousScreenAction;
            ScreenID = screenID;
            ExtraOpeningContext = extraOpeningContext;
        }
    }
}
