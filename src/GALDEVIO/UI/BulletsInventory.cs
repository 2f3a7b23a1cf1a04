/*
 * Tracks how many chambers are spent and mirrors that onto the chamber GameObjects.
 * CurrentBulletID counts spent chambers from index 0, and each change hides those chambers and
 * shows the rest.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class BulletsInventory
    {
        private GameObject[] bulletGOs;

        private int currentBulletID;

        public BulletsInventory(GameObject[] bulletGOs, int currentBulletID)
        {
            this.bulletGOs = bulletGOs;
            CurrentBulletID = currentBulletID;
        }

        public int MaxBulletsCount { get { return bulletGOs.Length; } }

        public int CurrentBulletID
        {
            get
            {
                return currentBulletID;
            }
            private set
            {
                currentBulletID = value;

                // With 6 chambers and ID 2, indices 0 and 1 are hidden and 2 to 5 are shown,
                // giving CurrentBulletsCount 4.
                for (int i = 0; i < bulletGOs.Length; i++)
                {
                    bulletGOs[i].SetActive(i >= value);
                }
            }
        }

        public int CurrentBulletsCount { get { return bulletGOs.Length - currentBulletID; } }

        #region Public Methods

        public bool AddBullet(int count = 1)
        {
            // Returns false and changes nothing when the added rounds would exceed the chamber
            // count.
            if(CurrentBulletsCount + count <= MaxBulletsCount)
            {
                CurrentBulletID -= count;
                return true;
            }

            return false;
        }

        public bool RemoveBullet(int count = 1)
        {
            // Returns false when no round is left.
            if (CurrentBulletsCount > 0)
            {
                CurrentBulletID += count;
                return true;
            }

            return false;
        }

        public bool IsBulletsFull()
        {
            return CurrentBulletsCount == MaxBulletsCount;
        }

        #endregion
    }
}
