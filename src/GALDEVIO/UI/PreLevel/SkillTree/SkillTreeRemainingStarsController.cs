/*
 * Shows the number of unassigned skill stars. On screen enable it requests the current skill data,
 * sets the animator's State to 1 and shows the count; after each skill data update it shows the
 * count from that update's context. A count of zero or less hides the counter and sets State to
 * -1.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.SkillTree
{
    public class SkillTreeRemainingStarsController : MonoBehaviour
    {
        #region Fields
        [SerializeField] private GameObject remainingStarsGO;
        [SerializeField] private Animator remainingStarAnimator;

        private TMP_Text starsCountText;
        private SkillTreeScreenController screenController;
        #endregion

        #region MonoBehaviour logic
        private void Awake()
        {
            // The text is found once, in Awake, among the children of the counter object that
            // setStarsCount later shows and hides.
            starsCountText = remainingStarsGO.GetComponentInChildren<TMP_Text>();
            screenController = gameObject.GetComponent<SkillTreeScreenController>();
        }
        private void Start()
        {
            screenController.OnScreenEnabled += onScreenEnabled;
            screenController.OnSkillDataUpdated += onSkillDataUpdated;
        }
        #endregion

        #region Updating visuals
        private void onSkillDataUpdated(RequestSkillsEventContext context)
        {
            setStarsCount(context.UnassignedStars);
        }

        private void onScreenEnabled()
        {
            var context = new RequestSkillsEventContext(screenController, SkillControl.SkillPath.Unselected);
            screenController.Notify<RequestSkillsEvent>(context);

            // State 1 is set only here, so once State is -1 it returns to 1 only on the next
            // screen enable, even if the count rises again.
            remainingStarAnimator.SetInteger("State", 1);
            setStarsCount(context.UnassignedStars);
        }

        private void setStarsCount(int count)
        {
            if (count <= 0)
            {
                remainingStarAnimator.SetInteger("State", -1);
                remainingStarsGO.SetActive(false);
            }
            else
            {
                remainingStarsGO.SetActive(true);
                starsCountText.text = count.ToString();
            }
            
        }
        #endregion
    }
}
