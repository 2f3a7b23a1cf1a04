/*
 * Serializable list of card texts, with a lookup by skill tag that returns the first exact match
 * or null.
 */
using System;
using System.Linq;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class CardsTextResources
    {
        public CardTextResources[] CardResources;

        public CardTextResources GetCardRes(string tag)
        {
            // Unlike the objective and bounty lookups, a miss logs nothing here; callers must
            // handle null themselves.
            return CardResources.FirstOrDefault(cardRes => cardRes.SKILL_TAG.Equals(tag));
        }
    }

    [Serializable]
    public class CardTextResources
    {
        public string SKILL_TAG;
        public string CardName;
        public string CardDescription;
        public string Rank1SkillText;
        public string Rank2SkillText;
    }
}
