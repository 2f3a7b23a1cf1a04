/*
 * Shows or hides each legendary gun part object according to the current profile each time the
 * screen is enabled, then makes its CanvasGroup visible through the extension methods.
 */
using UnityEngine;
using CanvasGroupExtension;

namespace GALDEVIO.UI.Memento
{
    public class LegendaryGunSubscreenController : MyBehaviour
    {
        #region Fields, Properties
        [SerializeField] private GameObject[] gunPartGOs;

        private CanvasGroup currentCanvasGroup;
        #endregion

        #region Unity API
        public override void Awake()
        {
            base.Awake();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }
        #endregion

        #region Class API
        private void setupGunParts()
        {
            // Profile is read right after Notify, so this relies on a listener filling it in
            // during that call.
            RequestProfileEventContext requestProfile = new RequestProfileEventContext(this);
            Notify<CurrentProfileRequestEvent>(requestProfile);

            foreach(var pair in requestProfile.Profile.LegendaryGunParts)
            {
                // The index is the key's last character minus 48, the character code of '0': a key
                // ending in '2' drives gunPartGOs[2]. Only one trailing digit is read, so keys
                // must end in a digit within the array's length.
                int key = (int)pair.Key[pair.Key.Length - 1] - 48;
                gunPartGOs[key].SetActive(pair.Value);
            }
        }

        public void EnableScreen()
        {
            setupGunParts();
            currentCanvasGroup.Enable();
        }

        public void DisableScreen()
        {
            currentCanvasGroup.Disable();
        }
        #endregion
    }
}
