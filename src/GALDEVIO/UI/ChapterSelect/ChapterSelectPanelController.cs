/*
 * Fills a chapter-info panel whenever a chapter button is hovered. The screen controller pushes
 * the current profile through OnProfileChanged, and the buttons manager reports the hovered button
 * index. That index selects both the chapter tag in PlayerProfileScript.CHAPTER_TAGS and the
 * localized chapter name. Each hover clears the two item lists, writes the collectible counts, and
 * instantiates one prefab per encounter: a character item for NPC encounters and a battle-arena
 * item for all others. The profile must arrive before the first hover, since the hover handler
 * reads it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using GALDEVIO.Localization;

namespace GALDEVIO.UI.ChapterSelect
{
    using Panel;
    public class ChapterSelectPanelController : MyBehaviour
    {
        [SerializeField]
        private TMP_Text chapterNameText;

        [SerializeField]
        private TMP_Text legendaryGunsCountText;
        [SerializeField]
        private TMP_Text mementosCountText;

        [Space(10f)]
        [SerializeField]
        private GameObject characterItemPrefabGO;
        [SerializeField]
        private GameObject battleArenaItemPrefabGO;

        [Space(10f)]
        [SerializeField]
        private Transform charactersContentTran;
        [SerializeField]
        private Transform battleArenasContentTran;

        private ChapterSelectScreenController screenController;
        private ChapterSelectButtonsManager buttonsManager;
        private ChapterSelectLocalizationController localizationController;

        private PlayerProfileScript profile;

        /// <summary>
        /// Cached so the characters list can be dropped from the parent layout when it has no
        /// items.
        /// </summary>
        private LayoutElement charactersContentGOLayoutElement;

        public override void Awake()
        {
            screenController = gameObject.GetComponent<ChapterSelectScreenController>();
            buttonsManager = gameObject.GetComponentInChildren<ChapterSelectButtonsManager>();
            localizationController = gameObject.GetComponent<ChapterSelectLocalizationController>();

            // Expects a LayoutElement on the characters container object.
            charactersContentGOLayoutElement = charactersContentTran.gameObject.GetComponent<LayoutElement>();
        }

        public override void Start()
        {
            // Starts with both lists empty, so nothing shows before the first hover fills them.
            removeAllItems();

            buttonsManager.OnButtonHovered += onButtonHovered;
            screenController.OnProfileChanged += onProfileChanged;
        }

        private void onProfileChanged(PlayerProfileScript profile)
        {
            this.profile = profile;
        }

        private void onButtonHovered(int buttonID)
        {
            // The same index reads the tag table and ChapterNames, so both must list chapters in
            // button order.
            var tag = PlayerProfileScript.CHAPTER_TAGS[buttonID];

            chapterNameText.text = localizationController.CurrentTextResources.ChapterNames[buttonID].ChapterNameText;
            // Needs profile to have been set by onProfileChanged and to hold an entry for this
            // tag.
            updatePanelContent(profile.ChapterEncounters[tag]);
        }

        private void updatePanelContent(PlayerProfileScript.ChapterInfo chapterData)
        {
            // Old items are removed first so the lists show only this chapter's encounters.
            removeAllItems();

            // Counts read acquired over total; for example, 2 acquired of 5 legendary gun parts
            // gives "2/5".
            legendaryGunsCountText.text = string.Format("{0}/{1}",
                                                       chapterData.AquiredGunParts,
                                                       chapterData.LegendaryGunParts.Length);
            mementosCountText.text = string.Format("{0}/{1}",
                                                    chapterData.AquiredMementos,
                                                    chapterData.Mementos.Length);

            // Only NPC items are counted, because only the characters container is hidden when
            // empty.
            var characterItemsCount = 0;
            foreach(var encounter in chapterData.Encounters)
            {
                if(encounter.IsNPC)
                {
                    var item = Instantiate(characterItemPrefabGO, charactersContentTran);
                    item.GetComponent<ChapterSelectPanelCharacterItem>()
                        .InitItem(encounter.Name,
                                  encounter.IsAlive ? "Alive" : "Dead");
                    ++characterItemsCount;
                }
                else
                {
                    var arenaName = GetArenaName(encounter.Name);
                    var item = Instantiate(battleArenaItemPrefabGO, battleArenasContentTran);
                    item.GetComponent<ChapterSelectPanelBattleArenaItem>()
                        .InitItem(arenaName, encounter.TopScore, encounter.DropCount);
                }
            }


            // With zero NPC encounters the characters container is ignored by the parent layout
            // and takes no space; any count above zero brings it back.
            charactersContentGOLayoutElement.ignoreLayout = characterItemsCount == 0;
        }

        private void removeAllItems()
        {
            // Destroy is deferred to the end of the frame, so childCount stays fixed during the
            // loop and every child is reached by index.
            for(int cursor = 0; cursor < battleArenasContentTran.childCount; ++cursor)
            {
                Destroy(battleArenasContentTran.GetChild(cursor).gameObject);
            }

            for (int cursor = 0; cursor < charactersContentTran.childCount; ++cursor)
            {
                Destroy(charactersContentTran.GetChild(cursor).gameObject);
            }
        }

        /// <summary>
        /// Compares the tag with each ArenaTag in array order and returns the first match's
        /// localized name. An unmatched tag is returned unchanged, so a tag with no entry is
        /// displayed as the raw tag.
        /// </summary>
        private string GetArenaName(string tag)
        {
            var resources = localizationController.ArenaNamesTextResources;

            for (int cursor = 0; cursor < resources.ArenaNames.Length; ++cursor)
            {
                if (string.Compare(tag, resources.ArenaNames[cursor].ArenaTag) == 0)
                    return resources.ArenaNames[cursor].ArenaName;
            }

            return tag;
        }
    }
}
