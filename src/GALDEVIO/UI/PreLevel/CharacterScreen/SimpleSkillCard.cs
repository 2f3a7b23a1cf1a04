/*
 * Draws one skill card, either face up with a row of stars or locked with the backface sprite;
 * InitCard sets the whole state each time, so a card can switch between the two.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.CharacterScreen
{
    public class SimpleSkillCard : MonoBehaviour
    {
        #region Fields, Properties
        // Components
        [SerializeField] private Image cardImg;

        [SerializeField] private GameObject starsContentGO;
        [SerializeField] private GameObject lockContentGO;

        [SerializeField] private Image[] starImgs;
        #endregion

        #region Class API
        public void InitCard(
            Sprite cardSprite,
            Sprite backfaceSprite, 
            bool isLocked, 
            int starsCount, 
            Sprite activeStarSprite, 
            Sprite inactiveStarSprite)
        {
            // Exactly one of the stars and lock containers is visible.
            starsContentGO.SetActive(!isLocked);
            lockContentGO.SetActive(isLocked);

            if (!isLocked)
            {
                cardImg.sprite = cardSprite;

                for (int i = 0; i < starImgs.Length; i++)
                {
                    // Images before starsCount are lit: starsCount 2 with 3 star images gives
                    // active, active, inactive.
                    starImgs[i].sprite = (i < starsCount) ? activeStarSprite : inactiveStarSprite;
                }

                return;
            }
            
            // Locked cards keep the star sprites from their last unlocked init, but the star
            // container is hidden.
            cardImg.sprite = backfaceSprite;
        }
        #endregion
    }
}
