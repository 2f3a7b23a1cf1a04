using System;
using UnityEngine;

namespace GALDEVIO.Localization
{
    //NOTE: Use the Character enum values when dynamically fetching from strings.

    [Serializable]
    public class CharactersTextResources
    {
        public CharacterTextResource[] Characters;

        /// <summary>
        /// Looks up by array index, not by tag: entries must follow the Character enum order. For
        /// example, an enum value of 2 reads the third entry.
        /// </summary>
        public string GetCharacterName(Character character)
        {
            return Characters[(int)character].CharacterName;
        }

        [Serializable]
        public class CharacterTextResource
        {
            public string CharacterTag;
            public string CharacterName;
        }
    }
}
