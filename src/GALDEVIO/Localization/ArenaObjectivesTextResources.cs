/*
 * Holds objective texts keyed by tag. The lookup returns the first entry whose tag matches, or
 * logs a warning and returns null when none does.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class ArenaObjectivesTextResources
    {
        public ObjectiveTextResource[] Objectives;

        public ObjectiveTextResource GetObjectiveTextResource(string tag)
        {
            // Linear search with case-sensitive ordinal string equality, so duplicate tags resolve
            // to the first entry in the array.
            ObjectiveTextResource res = Objectives.FirstOrDefault(o => o.TAG.Equals(tag));
            if (res == null)
            {
                Debug.LogWarning($"Tag: {tag} is not in 'ArenaObjectivesTextResources.json'");
            }

            return res;
        }

        [Serializable]
        public class ObjectiveTextResource
        {
            public string TAG;
            public string[] ObjectiveTexts;
        }
    }
}
