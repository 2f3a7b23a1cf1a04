/*
 * Serializable set of display strings for the gun selection screen; each field holds one label,
 * and the class has no logic.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class GunSelectScreenTextResources
    {
        public string JacksRevolverText;
        public string ChamberSizeText;
        public string PowerText;
        public string AccurancyText;
        public string WeightText;
        public string SelectText;
        public string EquipText;
        public string BackText;
    }
}
