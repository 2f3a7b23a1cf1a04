/*
 * Represents one save-slot button on the start screen. It shows either the empty-slot content or a
 * summary of a used profile, and reports focus and presses to the parent
 * StartGameScreenController. Start builds EventTrigger entries so that selection calls the
 * parent's ButtonHovered, pointer exit calls its ButtonsHoverDisabled, and both submit and pointer
 * down raise OnButtonPressed with the ID the parent assigned. Focus animations are triggered only
 * when the focus state is not already current or already the target of a running transition.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GALDEVIO.UI.StartGame
{
    public class StartGameScreenButtonController : MonoBehaviour
    {
        /// <summary>
        /// Raised with this slot's ButtonID; the parent screen subscribes to it in its Awake.
        /// </summary>
        public Action<int> OnButtonPressed;

        public bool IsInFocus { get; private set; }
        public EventTrigger GetEventTrigger
        {
            get
            {
                return trigger;
            }
        }

        private int buttonID;

        [SerializeField] private GameObject emptySlotContentGO, usedSlotContentGO;
        [Header("Used slot variables")]
        [SerializeField] private TMP_Text chapterNameText, profileTimeText, legendaryGunCountText, mementosCountText;
        [SerializeField] private Image pathMiniatureImg;

        private Animator anim;
        private StartGameScreenController startGameScreenController;
        private Button currentButton;
        private EventTrigger trigger;

        public int ButtonID
        {
            set
            {
                buttonID = value;
            }
            get
            {
                return buttonID;
            }
        }

        /// <summary>
        /// The Animator and Button must be on this object, the EventTrigger on this object or a
        /// child, and a StartGameScreenController on this object or a parent.
        /// </summary>
        private void Awake()
        {
            anim = gameObject.GetComponent<Animator>();
            startGameScreenController = gameObject.GetComponentInParent<StartGameScreenController>();
            currentButton = gameObject.GetComponent<Button>();
            trigger = gameObject.GetComponentInChildren<EventTrigger>();
        }

        private void Start()
        {
            setupButtonEvent();
        }

        private void setupButtonEvent()
        {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerEnter;
            // Pointer hover only selects the Button; the focus bookkeeping is left to the Select
            // entry.
            entry.callback.AddListener((eventData) => {currentButton.Select();});

            EventTrigger.Entry entry2 = new EventTrigger.Entry();
            entry2.eventID = EventTriggerType.PointerExit;
            entry2.callback.AddListener((eventData) => {DisableHover();});

            EventTrigger.Entry entry3 = new EventTrigger.Entry();
            entry3.eventID = EventTriggerType.Submit;
            entry3.callback.AddListener((eventData) => { if (OnButtonPressed != null) OnButtonPressed(this.buttonID); });

            EventTrigger.Entry entry4 = new EventTrigger.Entry();
            entry4.eventID = EventTriggerType.PointerDown;
            // Pointer down raises the same press as Submit, so a mouse click counts on press-down
            // rather than on release.
            entry4.callback.AddListener((eventData) => { Debug.Log("Submitting"); if (OnButtonPressed != null) OnButtonPressed(this.buttonID); });

            EventTrigger.Entry entry5 = new EventTrigger.Entry();
            entry5.eventID = EventTriggerType.Select;
            entry5.callback.AddListener((eventData) => { hoverButton(); });

            trigger.triggers.Add(entry);
            trigger.triggers.Add(entry2);
            trigger.triggers.Add(entry3);
            trigger.triggers.Add(entry5);
            trigger.triggers.Add(entry4);
        }

        public void PlayFocusAnim()
        {
            // Focus is set only if FocusingAnim is neither the settled current state nor the
            // target of a running transition. For example, while a transition into FocusingAnim is
            // running, the next state already matches, so no second trigger is queued.
            if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("FocusingAnim")
             || anim.IsInTransition(0) && !anim.GetNextAnimatorStateInfo(0).IsName("FocusingAnim"))
            {
                anim.SetTrigger("Focus");
            }
        }

        private void playDisableFocusAnim()
        {
            // Mirrors PlayFocusAnim: DisableFocus is set only when FocusingAnim is the settled
            // state or the transition target, so buttons that are not in focus do not collect
            // pending triggers.
            if (!anim.IsInTransition(0) && anim.GetCurrentAnimatorStateInfo(0).IsName("FocusingAnim")
             || anim.IsInTransition(0) && anim.GetNextAnimatorStateInfo(0).IsName("FocusingAnim"))
            {
                 anim.SetTrigger("DisableFocus");
                 IsInFocus = false;
            }
        }

        public Button GetButton()
        {
            return currentButton;
        }

        public void SetSlotAsUsed(PlayerProfileScript profile, StartGameScreenController.PathSpriteMapping[] pathSpriteMiniaturesMapping)
        {
            chapterNameText.text = profile.CurrentChapterName;
            profileTimeText.text = profile.OverallPlaytime.ToString();
            // Counts are shown as found/total; for example, 3 parts found out of a list of 7 reads
            // "3/7".
            legendaryGunCountText.text = string.Format("{0}/{1}", profile.LegendaryGunPartsFound, profile.LegendaryGunParts.Count);
            mementosCountText.text = string.Format("{0}/{1}", profile.CollectiblesFound, profile.Mementos.Count);
            // Takes the first mapping whose Path equals the profile's selected path. With no
            // match, the null-conditional gives null and the image is left without a sprite.
            pathMiniatureImg.sprite = pathSpriteMiniaturesMapping.FirstOrDefault(m => m.Path == profile.SelectedPath)?.PathSprite;

            emptySlotContentGO.SetActive(false);
            usedSlotContentGO.SetActive(true);
        }

        public void SetSlotAsEmpty()
        {
            emptySlotContentGO.SetActive(true);
            usedSlotContentGO.SetActive(false);
        }

        private void hoverButton()
        {
            // The parent is told first, and its ButtonHovered unfocuses every other button before
            // this one is marked as in focus.
            startGameScreenController.ButtonHovered(this);
            IsInFocus = true;
        }

        /// <summary>
        /// Focus is cleared even when no unfocus animation was triggered. The parent deselects and
        /// resets its panel only if this is its current hovered button.
        /// </summary>
        public void DisableHover()
        {
            playDisableFocusAnim();
            IsInFocus = false;
            startGameScreenController.ButtonsHoverDisabled(this);
        }
    }
}
