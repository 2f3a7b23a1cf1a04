/*
 * Fills the details panel for the selected skill card. On selection it asks for the current skill
 * data through a RequestSkillsEvent, then shows either the unlocked view (rank descriptions, blood
 * cost and the stars already assigned) or the locked view (how many stars are needed to discover
 * the skill). When skill data later changes, it plays the enabling animations on the star slot
 * that matches the selected skill's new level. The star and blood-drop rows grow by cloning their
 * first child and never shrink; extra children are only hidden.
 */
using CanvasGroupExtension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.SkillTree
{
    public class SkillTreeCardDetailsController : MonoBehaviour
    {
        #region Fields

        [SerializeField] private CanvasGroup unlockedSmallTabContentCanvasGroup;
        [SerializeField] private CanvasGroup unlockedBigContentCanvasGroup;
        [Space(5)]
        [SerializeField] private CanvasGroup lockedSmallTabContentCanvasGroup;
        [SerializeField] private CanvasGroup lockedBigTabContentCanvasGroup;

        [Header("Locked content")]
        [SerializeField] private Transform levelStarsParentTran;

        [Header("Small details tab")]
        [SerializeField] private TMP_Text cardTitleText;
        [SerializeField] private TMP_Text skillTypeText;

        [Header("Big details tab")]
        [SerializeField] private TMP_Text descriptionText;        
        [SerializeField] private Animator[] starDetailsTextsAnims;
        [SerializeField] private Animator[] starsAnims;
        [SerializeField] private Transform bloodDropsParentTran;
        [SerializeField] private GameObject bloodCostContentGO;

        [Header("Hot fix addition #Rowan")]
        [SerializeField] private Transform Rank2DescriptionParent;
        [SerializeField] private Image Rank1SecondStarParent;

        private SkillTreeScreenController screenController;
        /// <summary>
        /// Set on each selection and read by onSkillDataUpdated, which relies on an earlier
        /// selection.
        /// </summary>
        private SkillBase currentSelectedSkill;

        #endregion

        #region MonoBehaviour logic
        private void Awake()
        {
            screenController = gameObject.GetComponent<SkillTreeScreenController>();
        }

        private void Start()
        {
            SkillCardsManager cardsManager = gameObject.GetComponent<SkillCardsManager>();
            cardsManager.OnSkillSelected += onSkillSelected;

            screenController.OnSkillDataUpdated += onSkillDataUpdated;
        }
        #endregion

        #region Handling input

        private void onSkillDataUpdated(RequestSkillsEventContext context)
        {
            // Levels count from 1 and slots from 0, so a skill that has just reached level 2
            // animates slot 1.
            int starIndex = (int)currentSelectedSkill.CurrentLevel - 1;
            starDetailsTextsAnims[starIndex].Play("RankDetailsEnablingAnim", 0, 0f);
            starsAnims[starIndex].Play("EnablingAnim", 0, 0f);
        }

        private void onSkillSelected(SkillCardUIController selectedCard)
        {
            currentSelectedSkill = selectedCard.CardSkill;
            // Path Unselected is passed, and AssignedStars is read from this same context after
            // Notify returns, so the handlers fill it in during the call.
            var context = new RequestSkillsEventContext(screenController, SkillControl.SkillPath.Unselected);
            screenController.Notify<RequestSkillsEvent>(context);

            if (selectedCard.CardSkill.IsDiscovered(context.AssignedStars))
            {
                // A skill with MaxLevel 1 hides the second star on rank one and the rank-two
                // description; MaxLevel 2 or more shows them.
                bool has2ndSkillStage = (int)currentSelectedSkill.MaxLevel > 1;

                Rank1SecondStarParent.enabled = has2ndSkillStage;
                Rank2DescriptionParent.gameObject.SetActive(has2ndSkillStage);

                setContentUnlocked(true);
                setBloodDropsCount(currentSelectedSkill.BloodCost);
                setupAssignedStars((int)currentSelectedSkill.CurrentLevel);
            }
            else
            {
                setContentUnlocked(false);
                // The locked view shows SkillLevelNeeded stars instead of the skill's own level.
                setLockedStarsCount(currentSelectedSkill.SkillLevelNeeded);
            }
        }

        private void setLockedStarsCount(int count)
        {
            // The first child serves as the template, so the parent needs at least one child; with
            // 2 children and a count of 4, two copies are added.
            if (levelStarsParentTran.childCount < count)
            {
                int instantiateCount = count - levelStarsParentTran.childCount;
                for (int i = 0; i < instantiateCount; i++)
                {
                    Instantiate(levelStarsParentTran.GetChild(0).gameObject, levelStarsParentTran);
                }
            }

            for (int i = 0; i < levelStarsParentTran.childCount; i++)
            {
                // Children past count stay but are hidden; with 4 children and a count of 1, only
                // child 0 is visible.
                levelStarsParentTran.GetChild(i).gameObject.SetActive(i < count);
            }
        }

        private void setBloodDropsCount(int count)
        {
            // A cost of zero or less hides the whole blood-cost block and leaves the drops as they
            // were.
            if (count <= 0)
            {
                bloodCostContentGO.SetActive(false);
                return;
            }

            bloodCostContentGO.SetActive(true);
            if (bloodDropsParentTran.childCount < count)
            {
                int instantiateCount = count - bloodDropsParentTran.childCount;
                for (int i = 0; i < instantiateCount; i++)
                {
                    // Instantiate on a Transform clones its whole GameObject, the same result as
                    // in setLockedStarsCount.
                    Instantiate(bloodDropsParentTran.GetChild(0), bloodDropsParentTran);
                }
            }

            for (int i = 0; i < bloodDropsParentTran.childCount; i++)
            {
                bloodDropsParentTran.GetChild(i).gameObject.SetActive(i < count);
            }
        }

        /// <summary>
        /// Showing stars and details only for already assigned stars.
        /// </summary>
        private void setupAssignedStars(int count)
        {
            // starsAnims is indexed with the same i, so it needs at least as many entries as
            // starDetailsTextsAnims. Slots below count snap to their enabled states at time 0; for
            // a count of 1, slot 0 is enabled and the rest are disabled.
            for (int i = 0; i < starDetailsTextsAnims.Length; i++)
            {
                if (i < count)
                {
                    starDetailsTextsAnims[i].Play("RankDetailsEnabledState", 0, 0f);
                    starsAnims[i].Play("ActiveStarState", 0, 0f);
                }
                else
                {
                    starDetailsTextsAnims[i].Play("RankDetailsDisabled", 0, 0f);
                    starsAnims[i].Play("DisabledState", 0, 0f);
                }
            }
        }

        private void setContentUnlocked(bool isUnlocked)
        {
            // Exactly one pair, locked or unlocked, small and big tab, is enabled at a time.
            if (isUnlocked)
            {
                lockedBigTabContentCanvasGroup.Disable();
                lockedSmallTabContentCanvasGroup.Disable();

                unlockedBigContentCanvasGroup.Enable();
                unlockedSmallTabContentCanvasGroup.Enable();
            }
            else
            {
                lockedBigTabContentCanvasGroup.Enable();
                lockedSmallTabContentCanvasGroup.Enable();

                unlockedBigContentCanvasGroup.Disable();
                unlockedSmallTabContentCanvasGroup.Disable();
            }
        }
        #endregion
    }
}
