/*
 * Holds text sets for each bounty, keyed by ID. The lookup returns the first set whose ID matches
 * exactly, or null after logging a warning.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class BountySpecificTextResources
    {
        public BountyTextResources[] BountyTexts;

        public BountyTextResources GetBountyTextResources(string ID)
        {
            BountyTextResources res = BountyTexts.FirstOrDefault(t => t.ID.Equals(ID));
            // Callers get null on a miss, so they must check before reading any field; the warning
            // only helps diagnosis and does not stop the null return.
            if (res == null)
            {
                Debug.LogWarning($"Bounty resources for ID {ID} are not in the BountySpecifiTextResources json");
            }

            return res;
        }

        [Serializable]
        public class BountyTextResources
        {
            public string ID;
            public string TitleText;
            public string DetailsText;
            public string QuoteText;
            public string RewardAmmountText;
        }
    }
}
