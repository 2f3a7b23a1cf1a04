/*
 * Wraps a memento grid subscreen. It forwards the child buttons manager's click and hover IDs
 * unchanged to its own OnMementoClicked and OnMementoHovered callbacks. Enabling and disabling
 * switch the CanvasGroup and button activity together. The title text is cleared on each enable
 * and set through SetSelected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CanvasGroupExtension;

namespace GALDEVIO.UI.Memento
{
    public class MementoSubscreenController : MonoBehaviour
    {
        #region Fields, Properties
        /// <summary>
        /// Both callbacks receive the button ID exactly as reported by the buttons manager; with no
        /// listener attached, clicks and hovers are dropped.
        /// </summary>
        public Action<int> OnMementoClicked;
        public Action<int> OnMementoHovered;

        [SerializeField] private TextMeshProUGUI TitleText;

        private CanvasGroup currentCanvasGroup;
        private ScreenButtonsManagerBase buttonsManager;
        #endregion

        #region Unity API
        private void Awake()
        {
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            buttonsManager = gameObject.GetComponentInChildren<ScreenButtonsManagerBase>();
        }

        private void Start()
        {
            buttonsManager.OnButtonClicked += onButtonClicked;
            buttonsManager.OnButtonHovered += onButtonHovered;
        }
        #endregion

        #region Event Callbacks
        private void onButtonClicked(int buttonID)
        {
            if(OnMementoClicked != null)
            {
                OnMementoClicked.Invoke(buttonID);
            }
        }

        private void onButtonHovered(int buttonID)
        {
            if (OnMementoHovered != null)
            {
                OnMementoHovered.Invoke(buttonID);
            }
        }
        #endregion

        #region Class API
        public void EnableScreen()
        {
            currentCanvasGroup.Enable();
            buttonsManager.EnableButtonsActivity();
            // Clearing here means no title is shown until SetSelected is called after enabling.
            TitleText.SetText(string.Empty);
        }

        public void DisableScreen()
        {
            currentCanvasGroup.Disable();
            buttonsManager.DisableButtonsActivity();
        }

        /// <summary>
        /// Replaces the title text as given; an empty string leaves the title blank.
        /// </summary>
        public void SetSelected(string text)
        {
            TitleText.SetText(text);
        }
        #endregion
    }
}
