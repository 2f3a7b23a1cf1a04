/*
 * Switches the read and stop button tips on the memento details screen in step with the details
 * controller's events. The two arrays are paired: entry i of each is toggled together, so
 * stopButtonTipGOs must be at least as long as readButtonTipGOs.
 */
using UnityEngine;

namespace GALDEVIO.UI.Memento.Details
{
    public class DetailsSubscreenButtonTips : MonoBehaviour
    {
#pragma warning disable 649
        [SerializeField] private GameObject[] readButtonTipGOs;
        [SerializeField] private GameObject[] stopButtonTipGOs;
#pragma warning restore 649

        private DetailsSubscreenController screenController;

        private void Awake()
        {
            screenController = gameObject.GetComponent<DetailsSubscreenController>();
        }

        private void Start()
        {
            screenController.OnScreenEnabled += onScreenEnable;
            screenController.OnReadingInput += onReadingInput;
            screenController.IsReadableQuery += setReadability;
        }

        private void onScreenEnable(Localization.MementoTextResources.MementoTextResource textRes)
        {
            // Unreadable mementos leave the tips as setReadability already set them, since the
            // controller sends that query before this event.
            if (screenController.isReadable)
            {
                setReadTipActive(true);
            }
        }

        private void onReadingInput(bool isReading)
        {
            setReadTipActive(!isReading);
        }

        private void setReadTipActive(bool isActive)
        {
            for(int i = 0; i < readButtonTipGOs.Length; i++)
            {
                readButtonTipGOs[i].SetActive(isActive);
                stopButtonTipGOs[i].SetActive(!isActive);
            }
        }

        /// <summary>
        /// Shows the read tips only when audio exists and hides every stop tip. It runs on each
        /// screen open, before any reading starts.
        /// </summary>
        private void setReadability(bool isActive)
        {
            for (int i = 0; i < readButtonTipGOs.Length; i++)
            {
                readButtonTipGOs[i].SetActive(isActive);
                stopButtonTipGOs[i].SetActive(false);
            }
        }


    }
}
