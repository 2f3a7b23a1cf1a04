/*
 * Manages the row of skill cards on the skill-tree screen. On every enable it requests skill data,
 * puts each skill of the screen's path into the card slot its Order names, links the cards into a
 * wrapping left-right chain and selects the first card. Hovering a card moves the hover effect
 * onto it and raises OnSkillSelected. Confirm input asks for a star to be added to the hovered
 * skill.
 */
using static SkillControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.SkillTree
{
    public class SkillCardsManager : MonoBehaviour
    {
        public System.Action<SkillCardUIController> OnSkillSelected;

        [SerializeField] private Animator cardHoverAnim;

        [SerializeField] private SkillCardUIController[] allSkillCards;

        private SkillCardUIController currentHoveredSkillCard;

        private SkillTreeScreenController screenController;

        private void Awake()
        {
            screenController = gameObject.GetComponent<SkillTreeScreenController>();

            foreach (SkillCardUIController cardController in allSkillCards)
                cardController.OnSkillCardHovered += onCardSelected;
        }

        private void Start()
        {
            screenController.OnScreenEnabled += onScreenEnabled;
            screenController.OnScreenDisabled += onScreenDisabled;

            screenController.OnConfirmInput += onAddStar;
        }

        private void onScreenEnabled()
        {
            RequestSkillsEventContext skillsContext = new RequestSkillsEventContext(screenController, SkillPath.Unselected);
            screenController.Notify<RequestSkillsEvent>(skillsContext);

            // The request is sent with SkillPath.Unselected. The skills shown are chosen
            // afterwards from the context by screenController.SkillPath.
            initSkillCards(skillsContext.GetSkillsFromPath(screenController.SkillPath), screenController.GetCurrentJackSpritesMap.SkillCardBackfaceSprite, skillsContext.AssignedStars);

            setupCardsNavigation();
            setInitialCardFocus();
        }

        private void onScreenDisabled()
        {
            deactivateSkillCards();
        }

        private void onAddStar()
        {
            // A star is requested only while the hovered skill is below its max level. With no
            // card hovered, confirm does nothing.
            if (currentHoveredSkillCard != null && currentHoveredSkillCard.CardSkill.CurrentLevel < currentHoveredSkillCard.CardSkill.MaxLevel)
                screenController.Notify<AddStarToSkillEvent>(new AddStarToSkillEventContext(screenController, currentHoveredSkillCard.CardSkill));
        }

        private void onCardSelected(SkillCardUIController hoveredCard)
        {
            // Hovering the same card again is ignored, so its hover animation doesn't restart.
            if (!hoveredCard.Equals(currentHoveredSkillCard))
            {
                currentHoveredSkillCard = hoveredCard;
                cardHoverAnim.transform.position = hoveredCard.GetCardWorldPosition;
                cardHoverAnim.Play("BloodHoverEnablingAnim", 0, 0);

                if (OnSkillSelected != null)
                    OnSkillSelected(hoveredCard);
            }
        }

        private void setupCardsNavigation()
        {
            for (int i = 0; i < allSkillCards.Length; i++)
            {
                Navigation customNavigation = new Navigation { mode = Navigation.Mode.Explicit };
                // Explicit wraparound links: with five cards, right from card 4 goes to card 0 and
                // left from card 0 goes to card 4.
                customNavigation.selectOnRight = allSkillCards[(i + 1) % allSkillCards.Length].GetSkillCardButton;
                customNavigation.selectOnLeft = allSkillCards[(i + allSkillCards.Length - 1) % allSkillCards.Length].GetSkillCardButton;

                allSkillCards[i].GetSkillCardButton.navigation = customNavigation;
            }
        }

        private void initSkillCards(SkillBase[] allSkills, Sprite pathCardBackfaceSprite, int currentStarLevel)
        {
            for (int i = 0; i < allSkills.Length; i++)
            {
                // Order is 1-based, so a skill with Order 1 fills slot 0.
                int idx = allSkills[i].Order - 1;
                allSkillCards[idx].InitCard(allSkills[i], pathCardBackfaceSprite, currentStarLevel);
            }
        }

        private void deactivateSkillCards()
        {
            // Clearing this makes the first hover after the next enable count as new.
            currentHoveredSkillCard = null;

            EventSystem.current.SetSelectedGameObject(null);
        }

        private void setInitialCardFocus()
        {
            EventSystem.current.SetSelectedGameObject(allSkillCards[0].GetSkillCardButton.gameObject);
        }
    }

}
