/*
 * Gives an Image its own instance of its material and feeds the serialized skew and alpha values
 * into that instance as shader floats. OnValidate does this on every inspector change, and
 * SetupMaterial does it at runtime. After SetupMaterial, OnRenderObject keeps the floats in step
 * while the Image is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class SkewHelper : MonoBehaviour
    {
        [SerializeField] private float rightSideSkew = 0;
        [SerializeField] private float leftSideSkew = 0;
        /// <summary>
        /// Written to _AlphaValue; the Range attribute limits it to 0 to 1 in the inspector.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float alpha = 1;

        private Material currentMat;
        private Image currentImg;

        private void OnValidate()
        {
            Image tempImg = gameObject.GetComponent<Image>();
            currentMat = Instantiate(tempImg.material);
            currentMat.name = "CloneMat";
            currentMat.SetTexture("_MainTexture", tempImg.mainTexture);
            tempImg.material = currentMat;
            tempImg.material.SetFloat("_SkewValueLeft", leftSideSkew);
            tempImg.material.SetFloat("_SkewValueRight", rightSideSkew);
            tempImg.material.SetFloat("_AlphaValue", alpha);
        }

        private void OnRenderObject()
        {
            // currentImg is set only by SetupMaterial, so nothing updates until that has been
            // called.
            if (currentImg != null && currentImg.enabled == true)
            {
                currentMat.SetFloat("_SkewValueLeft", leftSideSkew);
                currentMat.SetFloat("_SkewValueRight", rightSideSkew);
                currentImg.material.SetFloat("_AlphaValue", alpha);
            }
        }

        public void SetupMaterial()
        {
            // Each call instantiates another copy of whatever material the Image holds at the
            // time.
            currentImg = gameObject.GetComponent<Image>();
            currentMat = Instantiate(currentImg.material);
            currentMat.SetTexture("_MainTexture", currentImg.mainTexture);
            currentImg.material = currentMat;
        }
    }
}
