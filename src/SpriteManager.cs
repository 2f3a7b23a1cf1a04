using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is a singleton, and holds references to most sprites that are used in the game.
/// 
/// If any other scripts needs access to any arbitrary sprites used in the game, it can reference this class and use them.
/// Because it's on a scene that persists through all scenes, if it's been called from the correct object, you shouldn't need to assign it on inspector.
/// </summary>
public class SpriteManager : MyBehaviour
{
    #region Instance
    private static SpriteManager singleton;
    public static SpriteManager Instance
    {
        get { return singleton; }
        set
        {
            // The first instance to register wins; later ones lose their component, which is the
            // reverse of SoundMasterControl.
            if (singleton == null)
            {
                singleton = value;
            }
            else
            {
                // Destroys only the duplicate component, so its GameObject stays in the scene.
                Destroy(value);
            }
        }
    }
    #endregion

    [System.Serializable] // Both of the notification icon systems currently use it.
    public class SpritePair
    {
        /// <summary>
        /// Amount is the count this sprite stands for in the lists below.
        /// </summary>
        public int Amount;
        public Sprite Spr;
    }

    [Header("Status Effects")]
    public Sprite StunStatusSprite;
    public Sprite CoverStatusSprite, PoisonStatusSprite, BountyStatusSprite;

    [Header("Battle Grid")]
    public Sprite WhiteCircle; // These are used for the movement decals
    public Sprite RedCircle;
    public Sprite DottedLine; // These are used for the speedline decals
    public Sprite SolidLineWhite;
    public Sprite SolidLineRed;
    public Sprite HoneyLeft, HoneyCenter, HoneyRight; // When you're not facing the beholders, you see this
    public Material DottedMaterialWhite, DottedMaterialRed, SolidMaterialWhite, SolidMaterialRed; // These materials are used for the speedline decals (dotted one uses uv offset, solid one uses  the entire uv)

    public Transform MoveIndicator; // Showing the player their current position (using player class atm)
    public Transform TargetReachIndicator; // The position of the character you've selected to attack / heal with

    [Header("Battle Icons")]
    public Sprite MeleeAttackIcon; // These two are inserted into the tooltip window on the right while the user is moving around
    public Sprite BloodsuckSprite;
    public Sprite FullCoverLeftSprite, FullCoverRightSprite, HalfCoverLeftSprite, HalfCoverRightSprite; // When you're facing the beholders, you see this
    public SpriteRenderer IconPrefab; // This is used for both the notification and hit prediction icons

    public List<SpritePair> GroundBloodPairs;
    public List<SpritePair> GroundHealthPairs, HealingNotifications;

    public override void Awake()
    {
        base.Awake();

        // Set in Awake so the instance is in place before other components' Start methods read it.
        Instance = this;
    }
}
