/*
 * Fills the character screen's skill path tab from a skills request: the assigned star count, an
 * unassigned-stars badge, the path's card sprite, one skill card per skill, and the path's
 * localized name, subheading and description. InitContent runs these steps in that order and reads
 * everything from the request it is given.
 */
using GALDEVIO.Localization;
using static SkillControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.CharacterScreen
{
    public class PreLevelPathTab : MonoBehaviour
    {
        #region Fields, Properties
        // Components
        [SerializeField] private JackPathSpritesMap jackPathSpriteMap;

        [SerializeField] private Image pathCardImg;

        [SerializeField] private TMP_Text unassignedStartText;
        [SerializeField] private GameObject unassignedStarsContentGO;

        [SerializeField] private Sprite activeStarSprite;
        [SerializeField] private Sprite inactiveStarSprite;

        private CharacterScreenLocalizationController characterScreenLocalizationController;

        [Header("Texts")]
        [SerializeField] private TMP_Text skillLevelNumberText;

        [SerializeField] private TMP_Text pathNameText;
        [SerializeField] private TMP_Text subheadingText;
        [SerializeField] private TMP_Text descriptionText;

        [SerializeField] private SimpleSkillCard[] skillCards;
        #endregion

        #region Unity API
        private void Awake()
        {
            characterScreenLocalizationController = gameObject.GetComponent<CharacterScreenLocalizationController>();
        }
        #endregion

        #region Class API
        public void InitContent(RequestSkillsEventContext skillsRequest)
        {
            skillLevelNumberText.text = skillsRequest.AssignedStars.ToString();

            initUnassignedStars(skillsRequest.UnassignedStars);

            initCards(skillsRequest);
            initTexts(skillsRequest.CurrentPath);
        }

        private void initTexts(SkillPath currentPath)
        {
            PersonalityTextResources resources = characterScreenLocalizationController.GetPersonalityTextResources(currentPath);

            pathNameText.text = resources.ClassNameText;
            subheadingText.text = resources.ClassSubheadingText;
            descriptionText.text = resources.ClassDescriptionText;
        }

        private void initUnassignedStars(int unassignedStarsCount)
        {
            // The badge shows only for a positive count; zero or less hides it and leaves the old
            // number in the text.
            if (unassignedStarsCount > 0)
            {
                unassignedStarsContentGO.SetActive(true);
                unassignedStartText.text = unassignedStarsCount.ToString();
                return;
            }

            unassignedStarsContentGO.SetActive(false);
        }

        private void initCards(RequestSkillsEventContext skillsRequest)
        {
            // The path's sprite map is looked up by CurrentPath; the same lookup supplies each
            // card's backface sprite below.
            pathCardImg.sprite = jackPathSpriteMap.GetJacksPathMap(skillsRequest.CurrentPath).PathSprite;

            SkillBase[] skills = skillsRequest.GetSkillsFromPath(skillsRequest.CurrentPath);

            for (int i = 0; i < skillCards.Length; i++)
            {
                // Stops once the skills run out, leaving any remaining cards as they were after
                // their last init.
                if (i >= skills.Length)
                {
                    Debug.LogWarning("not enough skills!");
                    break;
                }

                // Cards are placed by the skill's Order, not its array position; Order is 1-based,
                // so Order 1 fills skillCards[0]. Order must be between 1 and skillCards.Length,
                // and two skills with the same Order write the same card.
                int index = skills[i].Order - 1;

                // A card is locked when the skill is not discovered at the current assigned star
                // count; the current level becomes the number of lit stars.
                skillCards[index].InitCard(
                    skills[i].GetCurrentLevelSprite,
                    jackPathSpriteMap.GetJacksPathMap(skillsRequest.CurrentPath).SkillCardBackfaceSprite,
                    !skills[i].IsDiscovered(skillsRequest.AssignedStars),
                    (int)skills[i].CurrentLevel,
                    activeStarSprite,
                    inactiveStarSprite);
            }
        }
        #endregion
    }
}
