/*
 * Holds the configured action assets and hands them to anyone raising ActionsRequestEvent. At
 * Start it fills each action's description from the English (GB) localized texts, matched by tag.
 */
using UnityEngine;
using GALDEVIO.UI;
using GALDEVIO.Localization;
using System.Linq;

namespace GALDEVIO
{
    public class ActionsController : MyBehaviour
    {
        [SerializeField] ActionBase[] actions;
        
        public override void Start()
        {
            base.Start();

            addDescriptionTexts();
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<ActionsRequestEvent>(provideActions);
        }

        /// <summary>
        /// Stores the array itself in the context, so askers share it with this component.
        /// </summary>
        private void provideActions(EventContextBase context)
        {
            ((ActionsRequestEventContext)context).AllActions = actions;
        }

        private void addDescriptionTexts()
        {
            LocalizationTextsLoader loader = new LocalizationTextsLoader();
            RadialItemsTextResources generalItemTextResources = loader.GetActionItemsDesriptionTextResources(AvailableLanguages.ENGLISH_GB);

            if (generalItemTextResources.ItemsTexts == null)
            {
                return;
            }
            try
            {
                // First throws when no entry's TAG matches an action's tag; the catch then ends
                // the loop, so later actions in the array get no description.
                foreach (ActionBase action in actions)
                {
                    RadialItemDescriptionResources foundItemResources = generalItemTextResources.ItemsTexts
                        .First(i => i.TAG.Equals(action.GetTag));
                    if (foundItemResources != null)
                    {
                        action.SetDescription(foundItemResources.Description);
                    }
                }
            }
            catch
            {
                Debug.Log("Linq error.");
            }
        }
    }
}
