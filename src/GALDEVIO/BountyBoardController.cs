/*
 * Shows and hides the bounty board screen in response to events. An open event carrying a poster
 * sprite and a target tag does four things: it switches the UI view mode, fully blurs the gameplay
 * camera, fills the portrait and localized texts, and enables the canvas group. Confirm or cancel
 * input returns the view to free play and hides the screen. It then announces either the accepted
 * notice or the board's closing.
 */
using UnityEngine;
using UnityEngine.UI;
using CanvasGroupExtension;
using Colorful;
using TMPro;
using GALDEVIO.Localization;

namespace GALDEVIO
{
    namespace UI
    {
        public class BountyBoardController : MyBehaviour
        {
            [SerializeField] Image characterPortraitImg;
            
            BilateralGaussianBlur gameplayCameraBlur;
            CanvasGroup currentCanvasGroup;

            BountyBoardLocalizationController localizationController;

            #region UnityLifycycle
            /// <summary>
            /// Needs a BilateralGaussianBlur on Camera.main, plus a CanvasGroup and a
            /// BountyBoardLocalizationController on this object; Start relies on all three having
            /// been found here.
            /// </summary>
            public override void Awake()
            {
                base.Awake();

                gameplayCameraBlur = Camera.main.gameObject.GetComponent<BilateralGaussianBlur>();
                currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
                localizationController = gameObject.GetComponent<BountyBoardLocalizationController>();
            }

            public override void Start()
            {
                base.Start();

                // Starts hidden with the blur at 0, whatever state the scene was saved in.
                disableScreen();
            }
            #endregion

            #region MyBehaviour
            protected override void SubscribeForEvents()
            {
                Subscribe<BountyBoardOpenEvent>(onBountyBoardOpen);
                Subscribe<InputBountyBoardConfirm>(onBountyConfirm);
                Subscribe<InputBountyBoardCancel>(onBountyCancel);
            }
            #endregion

            #region EventHandlers
            private void onBountyCancel(EventContextBase context)
            {
                UIControll.instance.ViewMode = GUIControl.GameViewMode.InGameFree;

                disableScreen();
                Notify<BountyBoardCloseEvent>(new EventContextBase(this));
            }

            private void onBountyConfirm(EventContextBase context)
            {
                UIControll.instance.ViewMode = GUIControl.GameViewMode.InGameFree;

                disableScreen();
                Notify<NoticeAcceptedEvent>(new EventContextBase(this));
            }

            private void onBountyBoardOpen(EventContextBase context)
            {
                // A context of another type makes the cast yield null, and reading its fields then
                // throws.
                BountyEventContext bountyBoardContext = context as BountyEventContext;
                enableScreen(bountyBoardContext.BountyPoster, bountyBoardContext.TargetTag);
            }
            #endregion

            #region ScreenConroll
            private void enableScreen(Sprite portraitSprite, string targetTag)
            {
                UIControll.instance.ViewMode = GUIControl.GameViewMode.BountyBoard;

                // Writes the camera blur directly instead of going through the BlurTokenController
                // queue.
                gameplayCameraBlur.Amount = 1f;
                characterPortraitImg.sprite = portraitSprite;

                localizationController.LoadBountySpecificTexts(targetTag);
                currentCanvasGroup.Enable();
            }

            private void disableScreen()
            {
                gameplayCameraBlur.Amount = 0f;
                currentCanvasGroup.Disable();
            }
            #endregion
        }
    }
}
