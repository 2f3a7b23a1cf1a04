/*
 * Coordinates the memento screen and its three subscreens: the list, a detail view and a legendary
 * gun view. At most one is shown, recorded in currentEnabledScreen. Opening switches the UI view
 * mode to Memento, and closing restores the previous mode. Back input steps from the detail or gun
 * view to the list, and from the list closes the screen. List clicks and hovers arrive as button
 * indices into CollectibleTagsSequence, which become tags for localization lookups and the
 * inspected notification.
 */
using UnityEngine;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class MementoScreenController : MyBehaviour
    {
        /// <summary>
        /// The order maps list button indices to collectible tags: index 0 is CH0-bullet, so button
        /// 3 opens CH1-dreamcatcher.
        /// </summary>
        public static string[] CollectibleTagsSequence = {
                    "CH0-bullet",
                    "CH0-poster-shorty",
                    "CH0-letter-shorty",
                    "CH1-dreamcatcher",
                    "D1-poster-sullivan",
                    "CH2-sullivan-bust",
                    "CH2-letter-sullivan",
                    "CH3-photo",
                    "D2-poster-ramirez",
                    "CH4-epaulet",
                    "CH5-medals",
                    "D3-poster-vanessa",
                    "CH6-knife",
                    "CH6-letter-king",
                    "D4-train-ticket",
                    "D4-poster-jack",
                    "CH7-map",
                    "CH8-star"
                };

        #region private fields
        private CanvasGroup currentCanvasGroup;

        private Memento.MementoSubscreenController mementoSubscreen;
        private Memento.DetailsSubscreenController mementoDetailsSubscreen;
        private Memento.LegendaryGunSubscreenController gunSubscreen;

        private Localization.MementoScreenLocalizationController localizationCTRL;

        /// <summary>
        /// Saved when the screen opens and put back in DisableScreen.
        /// </summary>
        private GUIControl.GameViewMode previousViewMode;

        /// <summary>
        /// Null while the screen is closed. onBackButton uses its type to choose the step back.
        /// </summary>
        private MonoBehaviour currentEnabledScreen;
        #endregion

        #region MonoBehaviour Callbacks
        public override void Awake()
        {
            base.Awake();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();

            mementoSubscreen = gameObject.GetComponentInChildren<Memento.MementoSubscreenController>();
            mementoDetailsSubscreen = gameObject.GetComponentInChildren<Memento.DetailsSubscreenController>();
            gunSubscreen = gameObject.GetComponentInChildren<Memento.LegendaryGunSubscreenController>();
            localizationCTRL = gameObject.GetComponent<Localization.MementoScreenLocalizationController>();

            // Wired in Awake, so the list subscreen must sit under this object.
            mementoSubscreen.OnMementoClicked += onMementoClicked;
            mementoSubscreen.OnMementoHovered += onMementoHovered;
        }

        public override void Start()
        {
            base.Start();
            // Hidden at start and shown when OnEnableMementoScreenEvent arrives.
            currentCanvasGroup.Disable();
        }
        #endregion

        #region MyBehaviour virtuals
        protected override void SubscribeForEvents()
        {
            Subscribe<InputMementoScreenBackEvent>(onBackButton);
            Subscribe<OnEnableMementoScreenEvent>(onEnableScreen);

            Subscribe<LegendaryGunSwitchEvent>(onEnableLegendaryGunScreen);
        }
        #endregion

        #region event resolving
        private void onEnableScreen(EventContextBase context)
        {
            EnableScreen();
        }

        private void onEnableLegendaryGunScreen(EventContextBase context)
        {
            enableLegendaryGunScreen();
        }

        private void onBackButton(EventContextBase context)
        {
            // While the screen is closed this is null, and back does nothing.
            if(currentEnabledScreen is Memento.MementoSubscreenController)
            {
                DisableScreen();
            }
            else if(currentEnabledScreen is Memento.DetailsSubscreenController)
            {
                enableMementoScreen();
            }
            else if(currentEnabledScreen is Memento.LegendaryGunSubscreenController)
            {
                enableMementoScreen();
            }
        }

        private void onMementoClicked(int buttonID)
        {
            enableMementoDetailScreen(buttonID);
            // buttonID must be a valid index into CollectibleTagsSequence here.
            Notify<OnMementoInspectedEvent>(new TagEventContext(this, CollectibleTagsSequence[buttonID]));
        }

        private void onMementoHovered(int buttonId)
        {
            // Ids that are negative or past the last tag are ignored.
            if (buttonId < 0 || buttonId >= CollectibleTagsSequence.Length) return;
            
            Localization.MementoTextResources.MementoTextResource memento = localizationCTRL.GetMementoRes.GetMementoRes(CollectibleTagsSequence[buttonId]);
            mementoSubscreen.SetSelected(memento.MementoTitleText);
        }
        #endregion

        #region public methods
        public void EnableScreen()
        {
            // Saved before switching so that DisableScreen can restore it.
            previousViewMode = UIControll.instance.ViewMode;
            UIControll.instance.ViewMode = GUIControl.GameViewMode.Memento;

            currentCanvasGroup.Enable();

            enableMementoScreen();
        }

        private void DisableScreen()
        {
            UIControll.instance.ViewMode = previousViewMode;

            currentCanvasGroup.Disable();

            // All three subscreens are disabled, whichever one was shown.
            mementoSubscreen.DisableScreen();
            mementoDetailsSubscreen.DisableScreen();
            gunSubscreen.DisableScreen();

            currentEnabledScreen = null;
        }

        private void enableMementoScreen()
        {
            mementoSubscreen.EnableScreen();
            // Disabling the detail view also stops any narration it was playing.
            mementoDetailsSubscreen.DisableScreen();
            gunSubscreen.DisableScreen();

            currentEnabledScreen = mementoSubscreen;
        }

        private void enableMementoDetailScreen(int mementoID)
        {
            // The text resource is looked up first, so the detail view opens with that memento's
            // text and tag.
            Localization.MementoTextResources.MementoTextResource mementoTextRes =  localizationCTRL.GetMementoRes.GetMementoRes(CollectibleTagsSequence[mementoID]);
            
            mementoSubscreen.DisableScreen();
            mementoDetailsSubscreen.EnableScreen(mementoTextRes);
            gunSubscreen.DisableScreen();

            currentEnabledScreen = mementoDetailsSubscreen;
        }

        private void enableLegendaryGunScreen()
        {
            mementoSubscreen.DisableScreen();
            mementoDetailsSubscreen.DisableScreen();
            gunSubscreen.EnableScreen();

            currentEnabledScreen = gunSubscreen;
        }

        #endregion
    }
}
