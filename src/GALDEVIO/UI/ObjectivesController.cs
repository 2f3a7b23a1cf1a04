/*
 * Maintains the battle objectives list on the HUD. On battle entry it looks up the localized
 * objective texts for the battle's objective tag, resizes the list of item objects to match, and
 * records whether the panel should be shown. The animator is driven from outside through
 * AnimateEnabling and AnimateDisabling. A language change refills the list with the new texts.
 */
using UnityEngine;
using GALDEVIO.Localization;
using ArenaObjectivesTextResource = GALDEVIO.Localization.ArenaObjectivesTextResources.ObjectiveTextResource;
using GALDEVIO.UI.Objectives;

namespace GALDEVIO.UI
{
    public class ObjectivesController : MyBehaviour
    {
        [SerializeField] private Transform textItemsParentTran = null;
        [SerializeField] private GameObject textItem = null;

        private ObjectivesLocalizationController localizationController = null;
        private Animator anim = null;

        /// <summary>
        /// Set on battle entry, and true only when localized objectives exist for that battle.
        /// AnimateEnabling reads it.
        /// </summary>
        private bool shouldEnable = false;

        public override void Awake()
        {
            base.Awake();

            localizationController = gameObject.GetComponent<ObjectivesLocalizationController>();
            anim = gameObject.GetComponent<Animator>();
        }

        public override void Start()
        {
            base.Start();

            // Subscribed in Start, which Unity runs after Awake, so localizationController has
            // already been fetched.
            localizationController.OnLanguageChanged += onLanguageChanged;
        }

        protected override void SubscribeForEvents()
        {
            this.Subscribe<BattleEndsEvent>(onBattleEnds);
            this.Subscribe<BattleEnteredEvent>(onBattleEntered);
        }

        private void onLanguageChanged(ArenaObjectivesTextResource resource)
        {
            setupObjectives(resource.ObjectiveTexts);
        }

        private void onBattleEnds(EventContextBase context)
        {
            AnimateDisabling();
        }

        private void onBattleEntered(EventContextBase context)
        {
            // The event's source is expected to be the battle hub, whose objective tag selects the
            // text resource.
            BattleSystemHub system = context.Source as BattleSystemHub;
            ArenaObjectivesTextResource resource = localizationController.GetObjectiveTextResource(system.ObjectiveTag);
            if (resource != null)
            {
                setupObjectives(resource.ObjectiveTexts);
                shouldEnable = true;
            }
            else
            {
                shouldEnable = false;
            }
        }

        public void AnimateEnabling()
        {
            if (shouldEnable == true)
            {
                anim.SetTrigger("Enable");
            }
            else
            {
                // With nothing to show, the panel jumps straight to the start of its disabled
                // state instead of playing an enable animation.
                anim.Play("TimerDisabledAnim", 0, 0.0f);
            }
        }

        public void AnimateDisabling()
        {
            // Only a panel in an "Enabled"-tagged state plays its disable transition; in any other
            // state it is snapped to the disabled state.
            if (anim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled"))
            {
                anim.SetTrigger("Disable");
            }
            else
            {
                anim.Play("TimerDisabledAnim", 0, 0.0f);
            }
        }

        private void setupObjectives(string[] objectivesToLoad)
        {
            if (objectivesToLoad.Length > textItemsParentTran.childCount)
            {
                // Creates the missing items: 5 objectives and 3 children make 2 new items.
                int makeCount = Mathf.Abs(textItemsParentTran.childCount - objectivesToLoad.Length);
                for (int i = 0; i < makeCount; ++i)
                {
                    Instantiate(textItem, textItemsParentTran);
                }
            }
            else if (objectivesToLoad.Length < textItemsParentTran.childCount)
            {
                int removeCount = Mathf.Abs(objectivesToLoad.Length - textItemsParentTran.childCount);
                for (int i = 0; i < removeCount; ++i)
                {
                    GameObject lastChild = textItemsParentTran.GetChild(textItemsParentTran.childCount - 1).gameObject;
                    // Detaching before Destroy lowers childCount at once, because Destroy takes
                    // effect later in the frame. Without this, the loop would keep picking the
                    // same last child.
                    lastChild.transform.SetParent(null, false);
                    Destroy(lastChild);
                }
            }

            // Each item gets the text at its own index, in child order.
            ObjectiveItem[] items = textItemsParentTran.GetComponentsInChildren<ObjectiveItem>();

            for (int i = 0; i < items.Length; ++i)
            {
                items[i].SetObjective(objectivesToLoad[i]);
            }
        }
    }
}
