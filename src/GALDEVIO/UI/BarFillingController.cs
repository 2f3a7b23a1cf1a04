/*
 * Drives a ten-tile bar control whose value runs from 0 to 9. cacheComponents sorts child images
 * by object name into tiles, dividers and an empty-fill image. Left and right clicks then move the
 * index, redraw the bar and pass the index to the current setting. The fill method reads those
 * arrays, so it depends on cacheComponents having run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class BarFillingController : SettingsUITabElement
    {
        GameObject[] dividerGOs;
        GameObject[] tileGOs;
        GameObject emptyFillGO;

        int currentID = 0;

        protected override void cacheComponents()
        {
            Image[] images = gameObject.GetComponentsInChildren<Image>(true);

            System.Collections.Generic.List<GameObject> dividerGOList = new System.Collections.Generic.List<GameObject>();
            System.Collections.Generic.List<GameObject> tileGOList = new System.Collections.Generic.List<GameObject>();

            foreach (Image image in images)
            {
                if (image.gameObject.name.Equals("BarTileFillImg"))
                    tileGOList.Add(image.gameObject);
                else if (image.gameObject.name.Equals("BarDividerImg"))
                    dividerGOList.Add(image.gameObject);
                else if (image.gameObject.name.Equals("EmptyFillGO"))
                    emptyFillGO = image.gameObject;
            }

            dividerGOs = dividerGOList.ToArray();
            tileGOs = tileGOList.ToArray();

            // The layout expects nine dividers between ten tiles. A mismatch only logs a warning,
            // and the fill then runs over whatever was found.
            if (dividerGOs.Length != 9 || tileGOs.Length != 10)
                Debug.LogWarning("Bar fill not cached properly!!");
        }

        [UnityEngine.ContextMenu("SetRand")]
        public void SetBarFillRandom()
        {
            // The int overload excludes its upper bound, so this gives 0 to 9.
            int value = UnityEngine.Random.Range(0, 10);
            setBarFillValue(value);

            Debug.Log(value);
        }

        /// <summary>
        /// Example with value 3: tiles 0–2 are shown and 3–9 hidden, while dividers 3–8 are shown
        /// and 0–2 hidden.
        /// </summary>
        void setBarFillValue(int value)
        {
            for (int i = 0; i < tileGOs.Length; i++)
            {
                if (i < value)
                    tileGOs[i].SetActive(true);
                else
                    tileGOs[i].SetActive(false);
            }

            for (int i = 0; i < dividerGOs.Length; i++)
            {
                if (i >= value)
                    dividerGOs[i].SetActive(true);
                else
                    dividerGOs[i].SetActive(false);
            }

            emptyFillGO.SetActive(true);

            currentSetting.OnSettingChanged(value);
        }

        public override void OnLeftButtonClicked()
        {
            currentID--;

            // At 0, a left click goes to -1 and is clamped back to 0 before returning, so neither
            // the bar nor the setting changes. A right click at 9 behaves the same way.
            if (currentID < 0)
            {
                currentID = Mathf.Clamp(currentID, 0, 9);
                return;
            }

            setBarFillValue(currentID);
        }

        public override void OnRightButtonClicked()
        {
            currentID++;

            if (currentID > 9)
            {
                currentID = Mathf.Clamp(currentID, 0, 9);
                return;
            }

            setBarFillValue(currentID);
        }
    }
}
