/*
 * Serializable list of per-gun name, description and quote texts, looked up by gun tag.
 */
using System;
using System.Linq;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class GunsTextResources
    {
        [Serializable]
        public class GunTextResources
        {
            public string GunTag;
            public string GunNameText;
            public string GunDescriptionText;
            public string GunCiteText;
        }
        public GunTextResources[] GunsTexts;

        public GunTextResources GetGunTextResourcesByTag(string gunTag)
        {
            // Returns null when no tag matches. Equals is case-sensitive, and an entry with a null
            // GunTag throws when reached.
            return GunsTexts.FirstOrDefault(g => g.GunTag.Equals(gunTag));
        }
    }
}
