/*
 * Drives one animated UI button and reports its clicks and hover changes to listeners such as
 * ScreenButtonsManagerBase. Awake wires EventTrigger entries so that pointer enter selects the
 * Button and the resulting Select event counts as hover. Pointer exit ends hover, and submit or
 * pointer down counts as a click. Every entry does nothing while IsEnabled is false. Focus
 * animations fire only when the animator is not already in or heading to the FocusingAnim state,
 * and subclasses react through two hooks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GALDEVIO
{
    namespace UI
    {
        public class ScreenButtonControllerBase : MonoBehaviour
        {
            public System.Action<ScreenButtonControllerBase> OnButtonClicked;
            public System.Action<ScreenButtonControllerBase> OnButtonHovered;
            public System.Action<ScreenButtonControllerBase> OnButtonHoverDisabled;

            protected Animator anim;
            Button currentButton;
            public bool IsEnabled { get; private set; }
            public bool IsInFocus { get; private set; }
            public Animator GetAnimator { get { return anim; } }

            protected virtual void Awake()
            {
                IsEnabled = true;
                // Animator, Button and EventTrigger must sit on the same object; a missing
                // EventTrigger makes setupButtonEvent throw here.
                anim = gameObject.GetComponent<Animator>();
                currentButton = gameObject.GetComponent<Button>();
                setupButtonEvent();
            }

            private void setupButtonEvent()
            {
                EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerEnter;
                // Hover is raised via Select rather than here, so mouse, keyboard and gamepad
                // selection share one path into hoverButton.
                entry.callback.AddListener((eventData) => { if (IsEnabled) { currentButton.Select();  } });
                EventTrigger.Entry entry2 = new EventTrigger.Entry();
                entry2.eventID = EventTriggerType.PointerExit;
                entry2.callback.AddListener((eventData) => { if (IsEnabled) {  DisableHover(); } });
                EventTrigger.Entry entry4 = new EventTrigger.Entry();
                entry4.eventID = EventTriggerType.Select;
                entry4.callback.AddListener((eventData) => { if (IsEnabled) { hoverButton(); } });
                EventTrigger.Entry entry5 = new EventTrigger.Entry();
                entry5.eventID = EventTriggerType.Submit;
                entry5.callback.AddListener((eventData) => { if (IsEnabled) { onButtonClicked(); } });
                EventTrigger.Entry entry6 = new EventTrigger.Entry();
                entry6.eventID = EventTriggerType.PointerDown;
                entry6.callback.AddListener((eventData) => { if (IsEnabled) { onButtonClicked(); } });
                trigger.triggers.Add(entry6);
                trigger.triggers.Add(entry5);
                trigger.triggers.Add(entry);
                trigger.triggers.Add(entry2);
                trigger.triggers.Add(entry4);
            }

            private void onButtonClicked()
            {
                if (OnButtonClicked != null)
                    OnButtonClicked(this);
            }

            public void PlayFocusAnim()
            {
                // Fires Focus only when layer 0 is neither in FocusingAnim nor transitioning into
                // it, so repeated hovers don't queue extra triggers; the hook runs either way.
                if ((!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("FocusingAnim")) ||
                    (anim.IsInTransition(0) && !anim.GetNextAnimatorStateInfo(0).IsName("FocusingAnim")))
                    anim.SetTrigger("Focus");

                onFocusAnimSetup();
            }

            private void playDisableFocusAnim()
            {
                // Mirror of the focus check: DisableFocus fires only while FocusingAnim is the
                // current or next state.
                if ((!anim.IsInTransition(0) && anim.GetCurrentAnimatorStateInfo(0).IsName("FocusingAnim")) ||
                    (anim.IsInTransition(0) && anim.GetNextAnimatorStateInfo(0).IsName("FocusingAnim")))
                {
                    anim.SetTrigger("DisableFocus");
                    IsInFocus = false;
                }
                onDisableFocusAnimSetup();
            }

            public void SetEnabled(bool enable)
            {
                IsEnabled = enable;
                // Also drives the animator's Enabled flag; DisableHover can still be called
                // directly while the button is disabled.
                anim.SetBool("Enabled", enable);
            }

            public Button GetButton()
            {
                return currentButton;
            }

            private void hoverButton()
            {
                if (OnButtonHovered != null)
                    OnButtonHovered(this);
               // Set after the callbacks, so a listener reading IsInFocus during OnButtonHovered
               // still sees the old value.
               IsInFocus = true;
            }

            public void DisableHover()
            {
                // Skipped entirely while the Button component is disabled, so no hover-disabled
                // callback fires then; otherwise it fires even if the button was not in focus.
                if (currentButton.enabled)
                {
                    playDisableFocusAnim();
                    IsInFocus = false;
                    if (OnButtonHoverDisabled != null)
                        OnButtonHoverDisabled(this);
                }
            }

            protected virtual void onFocusAnimSetup()
            {
            }

            protected virtual void onDisableFocusAnimSetup()
            {
            }
        }
    }
}
