/*
 * Serializable name, subheading and description texts for one class.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class PersonalityTextResources
    {
        public string ClassNameText;
        public string ClassSubheadingText;
        public string ClassDescriptionText;
    }
}
