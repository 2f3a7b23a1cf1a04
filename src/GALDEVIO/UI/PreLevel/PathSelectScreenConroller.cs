/*
 * Runs the path-choice subscreen. Enabling gives each child card a path and sprite, subscribes to
 * horizontal-menu and confirm events, and selects the last card's button. Card selection arrives
 * as PathCardController.OnSkillPathSelected, whether it comes from horizontal input moving the
 * EventSystem selection or from the EventSystem directly. The handler records the card, animates
 * the others out and raises OnPathSelected. Confirm passes the current card's path to
 * OnPathConfirmed. PreLevelScreenManager enables and disables the screen through
 * IPreLevelSubscreen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GALDEVIO.UI.PreLevel.PathSelect;
using static SkillControl;
using GALDEVIO.Localization;
using UnityEngine.EventSystems;
using CanvasGroupExtension;

namespace GALDEVIO.UI.PreLevel
{
    public class PathSelectScreenConroller : MyBehaviour, IPreLevelSubscreen
    {
        public System.Action OnScreenEnabled;

        public System.Action<SkillPath> OnPathSelected;
        public System.Action<SkillPath> OnPathConfirmed;

        [SerializeField] private Image pathExampleCardImg;
        [SerializeField] private Image pathBackfaceCardImg;

        [SerializeField] private JackPathSpritesMap pathSpritesMap;

        private bool InputHorizontalBlock;

        private PathCardController[] pathCards;

        private PathCardController currentSelectedCard;

        private PathSelectLocalizationController pathLocalizationController;

        private CanvasGroup currentCanvasGroup;

        private int currentSelectedCardID;

        public override void Awake()
        {
            base.Awake();

            pathLocalizationController = gameObject.GetComponent<PathSelectLocalizationController>();
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            pathCards = gameObject.GetComponentsInChildren<PathCardController>();
        }

        public override void Start()
        {
            base.Start();
            disableScreen();

            foreach (PathCardController card in pathCards)
                card.OnSkillPathSelected += onSkillPathSelected;
        }

        private void onSkillPathSelected(PathCardController pathCard)
        {
            // Reselecting the same path skips the animations, but OnPathSelected is still raised
            // every time.
            if (currentSelectedCard == null || currentSelectedCard.GetPath != pathCard.GetPath)
            {
                // Store the selected card and keep the keyboard index in step with it.
                currentSelectedCard = pathCard;
                currentSelectedCardID = System.Array.IndexOf(pathCards, pathCard);

                foreach (PathCardController card in pathCards)
                {
                    if (card.GetPath != pathCard.GetPath)
                    {
                        card.PlayDeselectAnim();
                        // UI draws later siblings over earlier ones. Moving each other card to the
                        // end and the chosen card last leaves the chosen card on top.
                        card.transform.SetAsLastSibling();
                    }
                }

                pathCard.transform.SetAsLastSibling();
            }

            if (OnPathSelected != null)
                OnPathSelected(pathCard.GetPath);
        }

        private void initCards()
        {
            for (int i = 0; i < pathCards.Length; i++)
            {
                // Paths are assigned in reverse child order: card 0 gets path value 3, card 1
                // value 2, and so on.
                JackPathSpritesMap.JackPathSpriteMap mapData = pathSpritesMap.GetJacksPathMap((SkillPath)(3 - i));
                pathCards[i].InitCard(mapData.PathSprite, (SkillPath)(3 - i));
            }
        }

        private void enableScreen()
        {
            // The check keeps repeated enables from adding the handlers twice.
            if (!IsSubscribedToEvent<InputHorizontalMenuEvent>())
            {
                Subscribe<InputHorizontalMenuEvent>(onHorizontalInput);
                Subscribe<CharacterScreenConfirmEvent>(onConfirmInput);
            }

            InputHorizontalBlock = false;

            initCards();

            // Starts on the last card and selects its button through the EventSystem, the same
            // route horizontal input uses to move between cards.
            currentSelectedCardID = pathCards.Length - 1;
            EventSystem.current.SetSelectedGameObject(pathCards[currentSelectedCardID].GetButton.gameObject);

            currentCanvasGroup.Enable();
        }

        private void disableScreen()
        {

            if (IsSubscribedToEvent<InputHorizontalMenuEvent>())
            {
                Unsubscribe<InputHorizontalMenuEvent>(onHorizontalInput);
                Unsubscribe<CharacterScreenConfirmEvent>(onConfirmInput);
            }

            EventSystem.current.SetSelectedGameObject(null);

            // Cleared so the first selection after the next enable counts as new in
            // onSkillPathSelected.
            currentSelectedCard = null;
            currentSelectedCardID = -1;

            currentCanvasGroup.Disable();
        }

        private void onConfirmInput(EventContextBase context)
        {
            // Relies on a card having been selected since the last enable, because disableScreen
            // clears currentSelectedCard.
            if (OnPathConfirmed != null)
            {
                InputHorizontalBlock = false;
                OnPathConfirmed(currentSelectedCard.GetPath);
            }
        }

        private void onHorizontalInput(EventContextBase context)
        {
            if (InputHorizontalBlock)
                return;

            InputEventContext inputContext = context as InputEventContext;
            bool changed = false;

            // Below -0.4 moves to the next index and above 0.4 to the previous, with wrapping.
            // With three cards, index 0 becomes 1, or (0 + 3 - 1) % 3 = 2.
            if (inputContext.FloatValue < -0.4f)
            {
                currentSelectedCardID = (currentSelectedCardID + 1) % pathCards.Length;
                changed = true;
            }

            else if (inputContext.FloatValue > 0.4f)
            {
                currentSelectedCardID = (currentSelectedCardID + pathCards.Length - 1) % pathCards.Length;
                changed = true;
            }

            if (changed)
            {
                StartCoroutine(BlockHorizontal());

                // Only the EventSystem selection changes here. currentSelectedCard updates when
                // that selection reaches the card's trigger.
                EventSystem.current.SetSelectedGameObject(pathCards[currentSelectedCardID].GetButton.gameObject);
            }
        }

        private void onOpenPathSelect(EventContextBase context)
        {
            enableScreen();
        }

        public void EnableSubscreen()
        {
            enableScreen();

            if (OnScreenEnabled != null)
                OnScreenEnabled();
        }

        /// <summary>
        /// Same as EnableSubscreen: the cards are rebuilt and the selection goes back to the last
        /// card.
        /// </summary>
        void IPreLevelSubscreen.ReeanbleSubscreen()
        {
            enableScreen();

            if (OnScreenEnabled != null)
                OnScreenEnabled();
        }

        void IPreLevelSubscreen.DisableSubscreen()
        {
            disableScreen();
        }

        /// <summary>
        /// Holds the flag for 0.2 seconds so a held stick moves one card per interval.
        /// </summary>
        public IEnumerator BlockHorizontal()
        {
            InputHorizontalBlock = true;

            yield return new WaitForSeconds(0.2f);

            InputHorizontalBlock = false;
        }
    }
}
