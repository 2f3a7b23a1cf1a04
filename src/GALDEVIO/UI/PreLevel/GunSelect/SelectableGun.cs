/*
 * Binds one gun slot to a weapon through its inspector tag. It shows the normal image when that
 * weapon is purchased and the inactive image otherwise, and plays focus changes through Animator
 * triggers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.PreLevel.GunSelect
{
    public class SelectableGun : MonoBehaviour
    {
        public bool IsFocusable => weapon != null && weapon.Purchased;
        public WeaponBase GetWeapon => weapon;

        [SerializeField] private Image gunImg;

        [SerializeField] private Image gunInactiveImg;

        [SerializeField] private string gunTag;

        private Animator anim;

        private WeaponBase weapon;

        private void Awake()
        {
            anim = gameObject.GetComponent<Animator>();
        }

        /// <summary>
        /// Takes the first weapon whose Tag equals gunTag, compared case-sensitively. With no match
        /// the weapon stays null and the slot is not focusable. Rebind resets the animator before
        /// the images update.
        /// </summary>
        public void Init(WeaponBase[] weapons)
        {
            WeaponBase wepn = null;

            for (int i = 0; i < weapons.Length; i++)
            {
                if (string.Compare(gunTag, weapons[i].Tag) == 0)
                {
                    wepn = weapons[i];
                    break;
                }
            }

            weapon = wepn;

            anim.Rebind();

            gunImg.enabled = IsFocusable;
            gunInactiveImg.enabled = !IsFocusable;
        }

        public void SetGunFocus(bool isFocused)
        {
            // Setting one trigger clears the other, so a trigger left over from a quick earlier
            // change can't fire afterwards.
            if (isFocused)
            {
                anim.SetTrigger("Focus");
                anim.ResetTrigger("Unfocus");
            }
            else
            {
                anim.SetTrigger("Unfocus");
                anim.ResetTrigger("Focus");
            }
        }

        public bool UsesGunWithTag(string tag)
        {
            // The comparison ignores case, unlike the tag match in Init.
            return string.Compare(tag, gunTag, true) == 0;
        }
    }

}
