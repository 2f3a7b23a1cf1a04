/*
 * Shows one mana image per point of the current blood amount, using the image cached from each
 * slot under manaContentTran. SetupMana and the blood amount change event both set the count.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class ManaPointsController : MyBehaviour
    {
        [SerializeField]
        private Transform manaContentTran;

        private GameObject[] manaImgGOs;

        public override void Awake()
        {
            base.Awake();

            manaImgGOs = new GameObject[manaContentTran.childCount];

            for (int i = 0; i < manaContentTran.childCount; i++)
            {
                // Each slot's second child (index 1) is the image that gets toggled, so every slot
                // needs at least two children.
                manaImgGOs[i] = manaContentTran.GetChild(i).GetChild(1).gameObject;
            }
        }

        #region OverriddenMethods

        protected override void SubscribeForEvents()
        {
            this.Subscribe<BloodAmountChangesEvent>(onManaAmmountChanged);
        }

        #endregion

        #region Public Methods

        public void SetupMana(int currentMana)
        {
            internalManaSetup(currentMana);
        }

        #endregion

        #region Events Handling Methods

        private void onManaAmmountChanged(EventContextBase context)
        {
            int currentManaAmmount = ((BloodAmountChangesContext)context).CurrentBloodAmount;
            internalManaSetup(currentManaAmmount);
        }

        #endregion

        #region Specific Methods

        private void internalManaSetup(int currentManaAmmount)
        {
            // With 5 slots and 3 points, slots 0 to 2 are shown. A value of 0 or below hides every
            // slot, and a value above the slot count shows every slot.
            for (int i = 0; i < manaImgGOs.Length; i++)
            {
                manaImgGOs[i].SetActive(i < currentManaAmmount);
            }
        }

        #endregion
    }
}
