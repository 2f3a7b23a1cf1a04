/*
 * Holds one path card. InitCard gives it a path and sprite. When its object is selected through
 * the EventSystem, it plays the select animation and raises OnSkillPathSelected with itself, which
 * is how the path-select screen learns which card was chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using static SkillControl;

namespace GALDEVIO.UI.PreLevel.PathSelect
{
    public class PathCardController : MonoBehaviour
    {
        public System.Action<PathCardController> OnSkillPathSelected;
        public Button GetButton { get { return cardButton; } }
        public SkillPath GetPath { get { return path; } }

        [SerializeField] private Image pathImg;

        private SkillPath path;

        private Button cardButton;
        private Animator anim;

        private void Awake()
        {
            cardButton = gameObject.GetComponentInChildren<Button>();
            anim = gameObject.GetComponent<Animator>();

            prepareCardSelectEventTrigger();
        }
        /// <summary>
        /// Adds a Select entry to the child EventTrigger at runtime. Selecting that object by
        /// pointer, by navigation or through SetSelectedGameObject therefore reaches selectCard.
        /// </summary>
        private void prepareCardSelectEventTrigger()
        {
            EventTrigger trigger = gameObject.GetComponentInChildren<EventTrigger>();

            EventTrigger.Entry selectEntry = new EventTrigger.Entry() { eventID = EventTriggerType.Select };
            selectEntry.callback.AddListener((eventData) => { selectCard(); });

            trigger.triggers.Add(selectEntry);
        }

        public void InitCard(Sprite pathCardSprite, SkillPath path)
        {
            pathImg.sprite = pathCardSprite;
            this.path = path;
        }

        public void PlayDeselectAnim()
        {
            // Checks the tag of the current state on layer 0, so the trigger isn't set while the
            // card is already in a Deselected state.
            if (!anim.GetCurrentAnimatorStateInfo(0).IsTag("Deselected"))
                anim.SetTrigger("Deselect");
        }

        public void PlaySelectCardAnim()
        {
            if (!anim.GetCurrentAnimatorStateInfo(0).IsTag("Selected"))
                anim.SetTrigger("Select");
        }

        private void selectCard()
        {
            PlaySelectCardAnim();

            if (OnSkillPathSelected != null)
                OnSkillPathSelected(this);
        }
    }

}
