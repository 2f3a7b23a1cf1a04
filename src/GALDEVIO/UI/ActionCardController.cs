/*
 * Shows one action card in one of three looks by activating exactly one of three child objects,
 * and records which look is active so the manager can query it. Each Enable method also moves the
 * card within its parent's sibling order, and the order argument picks first or last sibling.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class ActionCardController : MonoBehaviour
    {
        [SerializeField]
        private GameObject lockedActionSpriteGO;

        [SerializeField]
        private GameObject hoveredActionSpriteGO;

        [SerializeField]
        private GameObject normalActionSpriteGO;

        /// <summary>
        /// Holds the default, LOCKED, until an Enable method runs, since LOCKED is the enum's first
        /// value.
        /// </summary>
        ActionCardsManager.ActionCardState currentCardState;

        public ActionCardsManager.ActionCardState GetCurrentCardState
        {
            get
            {
                return currentCardState;
            }
        }

        /// <summary>
        /// Order 0 sends a locked card to the front of the sibling list, where later siblings draw
        /// over it; any other value sends it to the end. The hovered and normal variants use the
        /// opposite mapping.
        /// </summary>
        public void EnableLockedCard(int order)
        {
            if(order == 0)
            {
                transform.SetAsFirstSibling();
            }
            else
            {
                transform.SetAsLastSibling();
            }

            lockedActionSpriteGO.SetActive(true);
            hoveredActionSpriteGO.SetActive(false);
            normalActionSpriteGO.SetActive(false);

            currentCardState = ActionCardsManager.ActionCardState.LOCKED;
        }

        public void EnableHoveredCard(int order)
        {
            if(order == 0)
            {
                transform.SetAsLastSibling();
            }
            else
            {
                transform.SetAsFirstSibling();
            }

            lockedActionSpriteGO.SetActive(false);
            hoveredActionSpriteGO.SetActive(true);
            normalActionSpriteGO.SetActive(false);

            currentCardState = ActionCardsManager.ActionCardState.HOVERED;
        }

        public void EnableNormalCard(int order)
        {
            if(order == 0)
            {
                transform.SetAsLastSibling();
            }
            else
            {
                transform.SetAsFirstSibling();
            }

            lockedActionSpriteGO.SetActive(false);
            hoveredActionSpriteGO.SetActive(false);
            normalActionSpriteGO.SetActive(true);

            currentCardState = ActionCardsManager.ActionCardState.NORMAL;
        }
    }
}
