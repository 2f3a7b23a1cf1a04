/*
 * Drives one skill card in the skill tree. InitCard assigns the skill and its three sprites, then
 * snaps the stars and the card animator to the skill's current level. Pointer and select events
 * toggle the hover flag and announce the hover to listeners. Every card subscribes to the screen
 * controller's OnSkillDataUpdated, so after any skill data update each card re-reads its own
 * skill's level and animates only the stars that have just become active. CardSkill stays null
 * until InitCard runs, and these handlers read it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.SkillTree
{
    public class SkillCardUIController : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// Set only by InitCard; the star handlers and CanStarBeAdded read it.
        /// </summary>
        public SkillBase CardSkill { get; private set; }
        /// <summary>
        /// Reads the position of the normal (level one) image, not this object's own transform.
        /// </summary>
        public Vector3 GetCardWorldPosition { get { return normalVariationImg.transform.position; } }
        public Button GetSkillCardButton { get { return skillCardButton; } }
        /// <summary>
        /// Raised with this card each time it gains pointer hover or selection focus.
        /// </summary>
        public Action<SkillCardUIController> OnSkillCardHovered;

        /// <summary>
        /// One animator per star slot; slot i is lit when the level is above i.
        /// </summary>
        [SerializeField] private Animator[] cardStarAnims;
        [SerializeField] private Image goldVariationImg;
        [SerializeField] private Image normalVariationImg;
        [SerializeField] private Image backfaceVariationImg;
        private Animator cardContentAnim;
        private Button skillCardButton;
        private SkillTreeScreenController screenController;
        #endregion

        #region MonoBehaviour logic
        private void Awake()
        {
            // GetComponentInChildren also searches this object itself, so the first Button and
            // Animator found on this object or below are cached.
            skillCardButton = gameObject.GetComponentInChildren<Button>();
            cardContentAnim = gameObject.GetComponentInChildren<Animator>();

            screenController = gameObject.GetComponentInParent<SkillTreeScreenController>();
            setupButtonEvents();
        }

        private void Start()
        {
            screenController.OnSkillDataUpdated += onStarAdded;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// True only when the skill is discovered for the stars already used on the given path and
        /// the skill manager also allows another star on it.
        /// </summary>
        public bool CanStarBeAdded(SkillControl.SkillPath path)
        { return CardSkill.IsDiscovered(SkillManager.Instance.GetUsedStars(path)) && SkillManager.Instance.CanStarBeAdded(CardSkill); }

        public void InitCard(SkillBase skillBase, Sprite backfaceSprite, int currentStarLevel)
        {
            this.CardSkill = skillBase;
            normalVariationImg.sprite = skillBase.LevelOneSprite;
            // Each image's SkewHelper is set up after its sprite is assigned.
            normalVariationImg.gameObject.GetComponent<SkewHelper>().SetupMaterial();

            goldVariationImg.sprite = skillBase.LevelTwoSprite;
            goldVariationImg.gameObject.GetComponent<SkewHelper>().SetupMaterial();

            backfaceVariationImg.sprite = backfaceSprite;
            backfaceVariationImg.gameObject.GetComponent<SkewHelper>().SetupMaterial();

            // CurrentLevel is cast to int and used as the count of lit stars.
            setupStarsCount((int)skillBase.CurrentLevel);
            // The card shows its gold state once the current level has reached MaxLevel; for
            // example, level 2 of max 2 passes golden as true.
            setupCardAnim(skillBase.IsDiscovered(currentStarLevel), skillBase.CurrentLevel >= skillBase.MaxLevel, (int)skillBase.CurrentLevel);
        }
        #endregion

        #region Handling input
        private void disableHover()
        { cardContentAnim.SetBool("IsHover", false); }

        private void hoverCard()
        {
            cardContentAnim.SetBool("IsHover", true);

            if (OnSkillCardHovered != null)
                OnSkillCardHovered(this);
        }

        private void onStarAdded(RequestSkillsEventContext context)
        {
            // Uses this card's own skill level rather than the context, so every card runs this,
            // and stars that are already active do not replay.
            starsAddition((int)CardSkill.CurrentLevel);
            // Discovery is judged here against the context's AssignedStars, whereas InitCard used
            // the star level passed in by its caller.
            starAdditionCardAnim(CardSkill.IsDiscovered(context.AssignedStars), CardSkill.CurrentLevel >= CardSkill.MaxLevel, (int)CardSkill.CurrentLevel);
        }

        private void setupButtonEvents()
        {
            // Entries are appended to the first EventTrigger on this object or its children, so
            // that component must exist.
            EventTrigger trigger = gameObject.GetComponentInChildren<EventTrigger>();

            EventTrigger.Entry enter = new EventTrigger.Entry();
            EventTrigger.Entry exit = new EventTrigger.Entry();

            // Pointer enter raises the hover and notifies listeners; pointer exit only clears the
            // animator flag and raises nothing.
            enter.eventID = EventTriggerType.PointerEnter;
            enter.callback.AddListener((eventData) => { hoverCard(); });

            exit.eventID = EventTriggerType.PointerExit;
            exit.callback.AddListener((eventData) => { disableHover(); });

            // Keyboard or stick focus hovers the card as the pointer does.
            EventTrigger.Entry selectEntry = new EventTrigger.Entry() { eventID = EventTriggerType.Select };
            selectEntry.callback.AddListener((eventData) => { hoverCard(); });
            EventTrigger.Entry deselectEntry = new EventTrigger.Entry() { eventID = EventTriggerType.Deselect };
            deselectEntry.callback.AddListener((eventData) => { disableHover(); });

            trigger.triggers.Add(enter);
            trigger.triggers.Add(exit);
            trigger.triggers.Add(selectEntry);
            trigger.triggers.Add(deselectEntry);
        }
        #endregion

        #region Updating visuals
        private void setupStarsCount(int starsCount)
        {
            for (int i = 0; i < cardStarAnims.Length; i++)
            {
                // Jumps straight into the final state at normalized time 0 with no activation
                // animation; for a level of 1 with three slots, slot 0 is active and slots 1 and 2
                // are inactive.
                if (i < starsCount)
                { cardStarAnims[i].Play("ActiveStarState", 0, 0f); }
                else
                { cardStarAnims[i].Play("InactiveStarState", 0, 0f) ; }
            }
        }

        private void starsAddition(int totalStarsCount)
        {
            for (int i = 0; i < cardStarAnims.Length; i++)
            {
                if (i < totalStarsCount)
                {
                    // Stars whose current state carries the Active tag are left alone; going from
                    // level 1 to 2, slot 0 keeps playing and only slot 1 plays ActivateStarAnim.
                    if (!cardStarAnims[i].GetCurrentAnimatorStateInfo(0).IsTag("Active"))
                    { cardStarAnims[i].Play("ActivateStarAnim", 0, 0f); }
                }
                else
                { cardStarAnims[i].Play("InactiveStarState", 0, 0f); }
            }
        }

        private void starAdditionCardAnim(bool isDiscovered, bool golden, int totalStarsCount)
        {
            // Only the parameters change here, so the animator moves on from its current state by
            // its own transitions instead of restarting.
            cardContentAnim.SetInteger("Level", totalStarsCount);
            cardContentAnim.SetBool("IsDiscovered", isDiscovered);
            cardContentAnim.SetBool("Golden", golden);
        }

        private void setupCardAnim(bool isDiscovered, bool golden, int level)
        {
            // Restarts from the backface state at time 0 before the parameters are set, so every
            // InitCard starts the card from the same state whatever it showed before.
            cardContentAnim.Play("BackfaceCardEnabledState", 0, 0f);

            cardContentAnim.SetBool("Golden", golden);
            cardContentAnim.SetInteger("Level", level);
            cardContentAnim.SetBool("IsDiscovered", isDiscovered);
        }
        #endregion
    }
}
