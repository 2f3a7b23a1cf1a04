/*
 * Switches the battle HUD's current-action area among three mutually exclusive views: the selected
 * action's details, the tips shown when no skill is selected, and the tips shown while the radial
 * action wheel is open. Each view handler sets all three GameObjects together, so exactly one view
 * is visible after it runs. A newly selected action also fills in the image, the name, the
 * free-action tab and the highlighted action-point cards.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GALDEVIO.UI
{	public class CurrentActionController : MyBehaviour
	{
		[SerializeField] private GameObject currentActionDetailsGO = null;
        [Space(10.0f)]
        [SerializeField] private GameObject noSkillSelectedButtonTipsGO = null;
        [SerializeField] private GameObject radialButtonTipsGO = null;
        [Space(10.0f)]
		[SerializeField] private Image currentActionImg = null;
		[SerializeField] private TMP_Text actionNameText = null;
		[SerializeField] private GameObject freeActionTabGO = null;

		[SerializeField] private ActionCardsManager actionCardsManager = null;

		protected override void SubscribeForEvents ()
		{
			// Battle entry, cancelling an action and confirming an action all return to the
			// no-skill view, so they share one handler.
			this.Subscribe<ActionChangedEvent>(onActionChanged);
            this.Subscribe<BattleEnteredEvent>(noSkillSelectedTipsEnable);
            this.Subscribe<ActionCancelEvent>(noSkillSelectedTipsEnable);
            this.Subscribe<ActionConfirmedEvent>(noSkillSelectedTipsEnable);
            this.Subscribe<ToggleTBControlsEvent>(onToggleRadial);
            this.Subscribe<UpdateMovementApCostEvent>(onAPCostUpdated);
		}

		private void onToggleRadial(EventContextBase context)
		{
			// Opening the wheel shows the radial tips. Closing it falls back to the no-skill view
			// rather than restoring the last action's details.
			ActionWheelToggleEventContext toggleContext = context as ActionWheelToggleEventContext;
            if (toggleContext.Toggle == true)
            {
                onRadialOpened();
            }
            else
            {
                // The handler never reads its context, so null is enough here.
                noSkillSelectedTipsEnable(null);
            }
		}

        private void onAPCostUpdated(EventContextBase context)
        {
            UpdateMovementApCostEventContext updateAp = context as UpdateMovementApCostEventContext;
            // Movement previews reuse the same card row as skills, highlighting as many
            // action-point cards as the movement costs.
            actionCardsManager.SetCardsHovered(updateAp.ApCost);
        }

        private void noSkillSelectedTipsEnable(EventContextBase context)
        {
            currentActionDetailsGO.SetActive(false);
            noSkillSelectedButtonTipsGO.SetActive(true);
            radialButtonTipsGO.SetActive(false);
        }

        private void onActionChanged(EventContextBase context)
		{
            currentActionDetailsGO.SetActive(true);
            noSkillSelectedButtonTipsGO.SetActive(false);
            radialButtonTipsGO.SetActive(false);

            ActionChangedEventContext actionContext = context as ActionChangedEventContext;
            setupActionPanel(actionContext.CurrentRadialItem);
		}

        private void onRadialOpened()
        {
            currentActionDetailsGO.SetActive(false);
            noSkillSelectedButtonTipsGO.SetActive(false);
            radialButtonTipsGO.SetActive(true);
        }

        private void setupActionPanel(IRadialMenuItem radialItem)
		{
			// Each of these calls reads from the radial item, so the details view always reflects
			// the item carried by the latest ActionChangedEvent.
			currentActionImg.sprite = radialItem.GetActiveSprite;
			actionNameText.text = radialItem.GetName;
			freeActionTabGO.SetActive(radialItem.IsFreeAction);
			// The highlight follows the action's point cost, through the same call the movement
			// preview uses.
			actionCardsManager.SetCardsHovered(radialItem.GetActionPointsCost);
		} 
	}
}
