/*
 * Draws a health bar by resizing a mask and its fill in opposite directions according to current
 * over maximum health. It also keeps one divider child per point of maximum health. Both the
 * public SetupHealth and the health change event go through the same setup, so the bar and the
 * dividers are recomputed together.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class HealthController : MyBehaviour
    {
        [SerializeField]
        private RectTransform healthMaskRectTran;

        [SerializeField]
        private RectTransform healthFillRectTran;

        [SerializeField]
        private Transform dividersTran;

        public Transform DividerPrefab;

        #region Overridden Methods

        protected override void SubscribeForEvents()
        {
            this.Subscribe<PlayerHealthChangesEvent>(onHealthChange);
        }

        #endregion

        #region Public Methods

        public void SetupHealth(int currentHealth, int maxHealth)
        {
            internalHealthSetup(currentHealth, maxHealth);
        }

        #endregion

        #region Events Handling Methods

        private void onHealthChange(EventContextBase context)
        {
            PlayerHealthChangesContext healthChangeContext = (PlayerHealthChangesContext)context;

            internalHealthSetup(healthChangeContext.CurrentHealth, healthChangeContext.MaxHealth);
        }

        #endregion

        #region Specific Methods

        private void internalHealthSetup(int currentHealth, int maxHealth)
        {
            // Float division keeps fractions: 3 of 4 gives 0.75.
            float healthFill = ((float)currentHealth) / maxHealth;

            Vector3 originalHealthPosition = healthMaskRectTran.localPosition;
            // The size change is twice the mask's local x times the missing fraction. With x at
            // 100 and fill 0.25 this is 200 - 50 = 150; full health gives 0.
            float xSizeMod = originalHealthPosition.x * 2 - originalHealthPosition.x * 2 * healthFill;
            healthMaskRectTran.sizeDelta = new Vector2(xSizeMod, 0f);
            // The fill receives the negated value (-150 in that example).
            healthFillRectTran.sizeDelta = new Vector2(-(xSizeMod), 0f);

            setupHealthbarDividers(maxHealth);
        }

        private void setupHealthbarDividers(int maxHealthCount)
        {
            // Brings the divider child count to maxHealthCount. Surplus children are destroyed
            // starting from the first, and missing ones are instantiated from DividerPrefab under
            // dividersTran.
            int divisionsCount = dividersTran.childCount;

            if(maxHealthCount < divisionsCount)
            {
                for (int i = 0; i < divisionsCount - maxHealthCount; i++)
                {
                    Destroy(dividersTran.GetChild(i).gameObject);
                }
            }
            else if(maxHealthCount > divisionsCount)
            {
                for (int i = 0; i < maxHealthCount - divisionsCount; i++)
                {
                    Transform divider =  Instantiate(DividerPrefab, Vector3.zero, Quaternion.identity, dividersTran);
                }
            }
        }

        #endregion
    }
}
