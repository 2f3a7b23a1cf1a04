/*
 * Serializable data holding pairs of arena tag and arena name, with no lookup logic of its own.
 */
using System;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class ArenaNameTextResources
    {
        public BattleArenaNameMapping[] ArenaNames;

        [Serializable]
        public class BattleArenaNameMapping
        {
            public string ArenaTag;
            public string ArenaName;
        }
    }
}
