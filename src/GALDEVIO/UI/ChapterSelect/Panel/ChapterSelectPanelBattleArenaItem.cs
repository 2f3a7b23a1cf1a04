/*
 * Shows one battle-arena row: its name, its top score as text, and a row of blood-drop images. The
 * first bloodDropsCount images use the active sprite and the rest use the inactive one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GALDEVIO.UI.ChapterSelect.Panel
{
    public class ChapterSelectPanelBattleArenaItem : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text battleArenaNameText;

        [SerializeField]
        private TMP_Text battleArenaScoreText;

        [SerializeField]
        private Image[] bloodDropImgs;

        [SerializeField]
        private Sprite activeBloodDropSprite;
        [SerializeField]
        private Sprite inactiveBloodDropSprite;


        public void InitItem(string battleArenaName, int battleArenaScore, int bloodDropsCount)
        {
            battleArenaNameText.text = battleArenaName;
            battleArenaScoreText.text = battleArenaScore.ToString();

            for(int cursor = 0; cursor < bloodDropImgs.Length; ++cursor)
            {
                // For example, with 3 images and a count of 2, images 0 and 1 are active and image
                // 2 is inactive. A count of 0 or less leaves all images inactive; a count above
                // the image count makes all of them active.
                bloodDropImgs[cursor].sprite = cursor < bloodDropsCount ? activeBloodDropSprite : inactiveBloodDropSprite;
            }
        }

    }
}
