/*
 * Wraps one gun page in the shop scroll: it fades its image in or out through animator triggers
 * and swaps the image's sprite. Both components are cached in Awake from this same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class GunItem: MonoBehaviour
    {
        private Animator animator;
        private Image gunItemImg;

        private void Awake()
        {
            animator = gameObject.GetComponent<Animator>();
            gunItemImg = gameObject.GetComponent<Image>();
        }

        public void PlayFadeOutImgAnim()
        {
            animator.SetTrigger("FadeOut");
        }

        public void PlayFadeInImgAnim()
        {
            animator.SetTrigger("FadeIn");
        }

        public void SetGunItemImg(Sprite sprite) 
        {
            gunItemImg.sprite = sprite;
        }
    }
}
