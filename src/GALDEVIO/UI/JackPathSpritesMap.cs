/*
 * Designer-made asset that pairs each SkillPath value with its path icon and two skill card
 * sprites. GetJacksPathMap scans the array in order.
 */
using System;
using System.Linq;
using UnityEngine;
using static SkillControl;

namespace GALDEVIO.UI
{
    
    [CreateAssetMenu(fileName = "JacksPathsMap", menuName = "JacksPathsMap")]
    public class JackPathSpritesMap : ScriptableObject
    {
        [Serializable]
        public class JackPathSpriteMap
        {
            public SkillPath PathType;
            public Sprite PathSprite;
            public Sprite SkillCardBackfaceSprite;
            public Sprite SkillCardExampleSprite;
        }

        public JackPathSpriteMap[] PathsSpritesMap;

        public JackPathSpriteMap GetJacksPathMap(SkillPath path)
        {
            // Returns null when no entry has the given path. If several entries share a path, the
            // earliest one in the array wins.
            return PathsSpritesMap.FirstOrDefault(m => m.PathType == path);
        }
    } 
 
}
