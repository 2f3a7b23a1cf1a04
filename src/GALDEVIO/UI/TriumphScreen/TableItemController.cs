/*
 * Shows one score row by caching three text components from the row's children in Awake and
 * exposing setters for name, count and score.
 */
using TMPro;
using UnityEngine;

namespace GALDEVIO.UI.TriumphScreen
{
    /// <summary>
    /// Score item controller (pistol, melee, explosive etc.).
    /// </summary>
    public class TableItemController : MonoBehaviour
    {
        private TMP_Text itemNameText;
        private TMP_Text countText;
        private TMP_Text scoreText;

        private void Awake()
        {
            // Child order is the contract: child 0 holds the name, 1 the count, 2 the score; the
            // row needs at least three children, or GetChild throws.
            itemNameText = transform.GetChild(0).GetComponent<TMP_Text>();
            countText = transform.GetChild(1).GetComponent<TMP_Text>();
            scoreText = transform.GetChild(2).GetComponent<TMP_Text>();
        }

        public void SetItemNameText(string itemName)
        {
            itemNameText.text = itemName;
        }

        public void SetCount(int count)
        {
            countText.text = count.ToString();
        }

        public void SetScore(int score)
        {
            scoreText.text = score.ToString();
        }
    }
}
