/*
 * Plays an Enable or Disable trigger on the nearest Animator, on this object or a parent, each
 * time this object's Toggle changes value, so the paginator dot animates with its selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class PaginatorItemController : MonoBehaviour
    {
        private Animator animator;
        private Toggle currentToggle;

        private void Awake()
        {
            animator = gameObject.GetComponentInParent<Animator>();

            currentToggle = gameObject.GetComponent<Toggle>();
            currentToggle.onValueChanged.AddListener(
                delegate(bool isOn)
                {
                    setItemActive(isOn);
                }
            );
        }

        private void setItemActive(bool isActive)
        {
            if(isActive) animator.SetTrigger("Enable");
            else animator.SetTrigger("Disable");
        }
    }
}
