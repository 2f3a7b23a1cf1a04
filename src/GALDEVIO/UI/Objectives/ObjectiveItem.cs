/*
 * Holds one line of the objectives list and writes the given text into its label.
 */
using UnityEngine;
using TMPro;

namespace GALDEVIO.UI.Objectives
{
    public class ObjectiveItem : MonoBehaviour
    {
        [SerializeField] private TMP_Text objectiveText = null;

        public void SetObjective(string text)
        {
            objectiveText.text = text;
        }
    }
}
