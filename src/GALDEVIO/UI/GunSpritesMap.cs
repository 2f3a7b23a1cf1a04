/*
 * Asset mapping weapon tags to sprites. GetWeaponSprite returns the sprite of the first entry
 * whose tag equals the given one, case-sensitively; with no match FirstOrDefault gives null and
 * reading WeaponSprite throws a NullReferenceException.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GALDEVIO.UI
{
    [CreateAssetMenu(fileName = "GunSpritesMap", menuName = "GunSpritesMap")]
    public class GunSpritesMap : ScriptableObject
    { 
        [Serializable]
        public class TagSpritePair
        {
            public string WeaponTag;
            public Sprite WeaponSprite;
        }

        public TagSpritePair[] WeaponSprites;

        public Sprite GetWeaponSprite(string tag)
        {
            return WeaponSprites.FirstOrDefault(
                w => w.WeaponTag.Equals(tag)
            ).WeaponSprite;
        }
    }
}
