/*
 * Serializable display strings for the path selection screen and its prompts.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class PathSelectTextResources
    {
        public string ChoosePathText;
        public string SignatureSkillText;
        public string SelectText;
        public string InspectText;
    }
}
