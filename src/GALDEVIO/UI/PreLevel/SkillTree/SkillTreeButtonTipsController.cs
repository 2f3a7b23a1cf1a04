/*
 * Colours the add-star hint texts when a card is selected: the enabled colour if that card can
 * take another star on the screen's current path, the disabled colour otherwise. It expects the
 * screen controller and the cards manager on this same GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.SkillTree
{
    public class SkillTreeButtonTipsController : MonoBehaviour
    {
        #region Fields
        [SerializeField] private TMP_Text[] addStarConditionTexts;
        [SerializeField] private Color disabledColor;
        [SerializeField] private Color enabledColor;

        private SkillTreeScreenController screenController;
        private SkillCardsManager cardsManager;
        #endregion

        #region MonoBehaviour logic
        private void Awake()
        {
            screenController = gameObject.GetComponent<SkillTreeScreenController>();
            cardsManager = gameObject.GetComponent<SkillCardsManager>();
        }

        private void Start()
        {
            cardsManager.OnSkillSelected += onSkillSelected;
        }
        #endregion

        #region Handling skill card logic
        private void onSkillSelected(SkillCardUIController selectedCard)
        {
            // The path comes from the screen controller, so it is the one last passed to
            // EnableSubscreen.
            if (selectedCard.CanStarBeAdded(screenController.SkillPath))
            {
                foreach (TMP_Text text in addStarConditionTexts)
                { text.color = enabledColor; }
            }
            else
            {
                foreach (TMP_Text text in addStarConditionTexts)
                { text.color = disabledColor; }
            }
        }
        #endregion
    }
}
