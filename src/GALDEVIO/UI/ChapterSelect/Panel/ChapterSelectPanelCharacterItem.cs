/*
 * Shows one character row by writing the given name and state into two text fields; the panel
 * controller passes "Alive" or "Dead" as the state.
 */
using UnityEngine;
using TMPro;

namespace GALDEVIO.UI.ChapterSelect.Panel
{
    public class ChapterSelectPanelCharacterItem : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text characterNameText;

        [SerializeField]
        private TMP_Text characterStateText;


        public void InitItem(string characterName, string characterState)
        {
            characterNameText.text = characterName;
            characterStateText.text = characterState;
        }
    }
}
