/*
 * Puts the sprite for the current skill path into the big card image each time the screen
 * controller announces it is enabled. EnableSubscreen stores the new path before raising that
 * callback, so the sprite matches the path just chosen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.SkillTree
{
    public class SkillTreeBigCardController : MonoBehaviour
    {
        #region Fields
        [SerializeField] private Image bigCardImg;
        private SkillTreeScreenController screenController;
        #endregion

        #region MonoBehaviour logic
        private void Awake()
        {
            screenController = gameObject.GetComponent<SkillTreeScreenController>();
        }

        private void Start()
        {
            screenController.OnScreenEnabled += onScreenEnabled;
        }
        #endregion

        #region Handling
        private void onScreenEnabled()
        {
            bigCardImg.sprite = screenController.GetCurrentJackSpritesMap.PathSprite;
        }
        #endregion
    }
}
