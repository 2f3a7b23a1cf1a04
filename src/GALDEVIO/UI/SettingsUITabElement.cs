/*
 * Base for one entry in the settings grid. It finds its setting component and the tab's Animator
 * and title text, and it shows focus by setting animator triggers and recoloring the title.
 * Subclasses cache their own parts in cacheComponents and react to left and right input.
 */
using TMPro;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class SettingsUITabElement : MonoBehaviour
    {
        private Color focusedTextColor;
        private Color normalTextColor;

        public bool IsFocused = false;

        protected ISetting currentSetting;

        protected Animator tabAnim;
        protected TMP_Text settingTabNameText;

        /// <summary>
        /// cacheComponents runs last, so subclasses can use currentSetting and the animator and
        /// text found above.
        /// </summary>
        protected void Awake()
        {
            ColorUtility.TryParseHtmlString("#9e0b0f", out focusedTextColor);
            normalTextColor = Color.white;
            // GetComponentInParent checks this GameObject first, so an Animator here is used ahead
            // of one on a parent.
            tabAnim = gameObject.GetComponentInParent<Animator>();
            currentSetting = gameObject.GetComponent<ISetting>();
            // The title is the first TMP_Text under the Animator's object.
            settingTabNameText = tabAnim.gameObject.GetComponentInChildren<TMP_Text>();
            cacheComponents();
        }

        protected virtual void cacheComponents() { }

        /// <summary>
        /// The trigger fires only when the tab is in NormalState or transitioning into it, so
        /// repeated calls do not stack triggers; the color and flag update in every case.
        /// </summary>
        public void EnableTabFocus()
        {
            // plays focus anim if current animation state is normal
            if (!tabAnim.IsInTransition(0) && tabAnim.GetCurrentAnimatorStateInfo(0).IsName("NormalState")
                || tabAnim.IsInTransition(0) && tabAnim.GetNextAnimatorStateInfo(0).IsName("NormalState"))
                tabAnim.SetTrigger("Enable");

            settingTabNameText.color = focusedTextColor;
            IsFocused = true;
        }

        /// <summary>
        /// Works the same way as EnableTabFocus, but keyed on EnabledState and the Disable trigger.
        /// </summary>
        public void DisableTabFocus()
        {
            // plays focus anim if current animation state is enabled/focused
            if (!tabAnim.IsInTransition(0) && tabAnim.GetCurrentAnimatorStateInfo(0).IsName("EnabledState")
                || tabAnim.IsInTransition(0) && tabAnim.GetNextAnimatorStateInfo(0).IsName("EnabledState"))
                tabAnim.SetTrigger("Disable");

            settingTabNameText.color = normalTextColor;
            IsFocused = false;
        }

        public virtual void OnLeftButtonClicked() { }

        public virtual void OnRightButtonClicked() { }

    }

}
