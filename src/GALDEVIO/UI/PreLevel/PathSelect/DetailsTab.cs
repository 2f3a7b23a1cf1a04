/*
 * When the path-select screen reports a selected path, replays the skill-card animation from its
 * start and swaps in that path's card back and example sprites from JackPathSpritesMap.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SkillControl;

namespace GALDEVIO.UI.PreLevel.PathSelect
{
    public class DetailsTab : MonoBehaviour
    {
        [SerializeField] private Animator skillCardsAnim;

        [SerializeField] private Image backfaceSkillCardImg;
        [SerializeField] private Image skillCardImg;

        [SerializeField] private JackPathSpritesMap jackPathSpritesMap;

        private PathSelectScreenConroller screenConroller;

        private void Awake()
        {
            screenConroller = gameObject.GetComponent<PathSelectScreenConroller>();
        }

        private void Start()
        {
            screenConroller.OnPathSelected += onPathSelected;
        }

        private void onPathSelected(SkillPath path)
        {
            // Normalized time 0 on layer 0 restarts the clip even while it is already playing, so
            // every selection replays it.
            skillCardsAnim.Play("SpecialCardsAnim", 0, 0f);

            JackPathSpritesMap.JackPathSpriteMap mapData = jackPathSpritesMap.GetJacksPathMap(path);

            backfaceSkillCardImg.sprite = mapData.SkillCardBackfaceSprite;
            skillCardImg.sprite = mapData.SkillCardExampleSprite;
        }
    }

}
