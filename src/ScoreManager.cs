/*
 * Tracks per-battle performance counters and turns them into a score and a blood reward from 0 to
 * 3. BattleEnteredEvent starts a fresh BattleArenaScore for the entering BattleSystemHub. The
 * Record methods and RecordTurnCountEvent update it during play, and BattleEndsEvent moves the
 * battle into LastBattle. BattleArenaClearedEvent then stores a beaten top score in the player's
 * profile and adds the earned blood. Each score property multiplies a counter by a weight chosen
 * by the arena's end type.
 */
using UnityEngine;
using System;

public class ScoreManager : MyBehaviour
{
    private static ScoreManager singleton;

    public static ScoreManager Instance
    {
        get { return singleton; }
        set
        {
            // Assigning a new instance destroys the previously stored ScoreManager component
            // before the reference is replaced.
            if (singleton != null)
                Destroy(singleton);
            singleton = value;
        }
    }

    public BattleSystemHub CurrentBattle;
    public BattleSystemHub LastBattle;
    [ReadOnly]
    public BattleArenaScore CurrentScoreBalance;

    public ScoreValuation PistolDamageValue;
    /// <summary>
    /// Scores are 0 until a battle has started. For example, 12 pistol damage with a weight of 5
    /// for the arena's end type gives 60.
    /// </summary>
    public int PistolDamageScore { get { return CurrentScoreBalance != null ? CurrentScoreBalance.PistolDamage * PistolDamageValue.GetValue(CurrentScoreBalance.ArenaType) : 0; } }

    public ScoreValuation MeleeDamageValue;
    public int MeleeDamageScore { get { return CurrentScoreBalance != null ? CurrentScoreBalance.MeleeDamage * MeleeDamageValue.GetValue(CurrentScoreBalance.ArenaType) : 0; } }

    public ScoreValuation ExplosiveDamageValue;
    public int ExplosiveDamageScore { get { return CurrentScoreBalance != null ? CurrentScoreBalance.ExplosiveDamage * ExplosiveDamageValue.GetValue(CurrentScoreBalance.ArenaType) : 0; } }

    public ScoreValuation SkillDamageValue;
    public int SkillDamageScore { get { return CurrentScoreBalance != null ? CurrentScoreBalance.SkillDamage * SkillDamageValue.GetValue(CurrentScoreBalance.ArenaType) : 0; } }

    public ScoreValuation BloodGainedValue;
    public int BloodGainedScore { get { return CurrentScoreBalance != null ? CurrentScoreBalance.BloodGained * BloodGainedValue.GetValue(CurrentScoreBalance.ArenaType) : 0; } }

    public ScoreValuation HealthLostValue;
    public int HealthLostScore { get { return CurrentScoreBalance != null ? CurrentScoreBalance.HealthLost * HealthLostValue.GetValue(CurrentScoreBalance.ArenaType) : 0; } }

    public ScoreValuation PotionsUsedValue;
    public int PotionsUsedScore { get { return CurrentScoreBalance != null ? CurrentScoreBalance.PotionsUsed * PotionsUsedValue.GetValue(CurrentScoreBalance.ArenaType) : 0; } }

    public ScoreValuation TurnsTakenValue;
    public int TurnsTakenScore { get { return CurrentScoreBalance != null ? CurrentScoreBalance.TurnsTaken * TurnsTakenValue.GetValue(CurrentScoreBalance.ArenaType) : 0; } }

    /// <summary>
    /// Sum of the seven weighted scores named here.
    /// </summary>
    public int TotalScore { get { return PistolDamageScore + MeleeDamageScore + ExplosiveDamageScore + SkillDamageScore + BloodGainedScore + HealthLostScore + TurnsTakenScore; } }

    public int CurrentBloodGain
    {
        get
        {
            if (CurrentBattle == null)
            {
                Debug.Log("No battle active.");
                return 0;
            }

            // Exactly three thresholds are required; any other setup yields 0.
            if (CurrentBattle.BloodScore == null || CurrentBattle.BloodScore.Length != 3)
            {
                Debug.Log("Blood score not set.");
                return 0;
            }

            int score = TotalScore;
            // Thresholds are checked from the last one down, and the 1-based index of the first
            // one reached is returned. With {100, 200, 300}, a score of 250 fails 300, passes 200
            // and yields 2; a score below 100 yields 0.
            for(int i = CurrentBattle.BloodScore.Length - 1; i >= 0; i--)
            {
                if(score >= CurrentBattle.BloodScore[i])
                {
                    return i + 1;
                }
            }

            return 0;
        }
    }

    public int LastBloodGain
    {
        get
        {
            if (LastBattle == null)
            {
                Debug.Log("No battle active.");
                return 0;
            }

            if (LastBattle.BloodScore == null || LastBattle.BloodScore.Length != 3)
            {
                Debug.Log("Blood score not set.");
                return 0;
            }

            // Scores the same TotalScore, built from CurrentScoreBalance, against LastBattle's
            // thresholds. CurrentScoreBalance is only replaced when the next battle starts, so
            // after BattleEndsEvent it still holds the ended battle's counters.
            int score = TotalScore;
            for(int i = LastBattle.BloodScore.Length - 1; i >= 0; i--)
            {
                if(score >= LastBattle.BloodScore[i])
                {
                    return i + 1;
                }
            }

            return 0;
        }
    }

    public override void Start()
    {
        base.Start();
        Instance = this;
    }

    /// <summary>
    /// Damage types map onto four counters: melee and bloodsuck share MeleeDamage, both skill types
    /// share SkillDamage, and other types are ignored. Like the other Record methods, it needs a
    /// started battle so that CurrentScoreBalance exists.
    /// </summary>
    public void RecordDamageDealt(int amount, Ammo.DamageType type)
    {
        switch (type)
        {
            case Ammo.DamageType.PrimaryWeapon:
                CurrentScoreBalance.PistolDamage += amount;
                break;
            case Ammo.DamageType.MeleeWeapon:
            case Ammo.DamageType.Bloodsuck:
                CurrentScoreBalance.MeleeDamage += amount;
                break;
            case Ammo.DamageType.SkillWeapon:
            case Ammo.DamageType.SkillMelee:
                CurrentScoreBalance.SkillDamage += amount;
                break;
            case Ammo.DamageType.Explosion:
                CurrentScoreBalance.ExplosiveDamage += amount;
                break;
        }
    }

    public void RecordDamageRecieved(int amount)
    {
        // The absolute value is taken, so a negative amount still increases HealthLost.
        CurrentScoreBalance.HealthLost += Mathf.Abs(amount);
    }

    public void RecordPotion()
    {
        CurrentScoreBalance.PotionsUsed++;
    }

    public void RecordBloodRecieved(int amount)
    {
        CurrentScoreBalance.BloodGained += amount;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<BattleEnteredEvent>(OnBattleStart);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
        Subscribe<BattleArenaClearedEvent>(OnBattleCleared);
        Subscribe<RecordTurnCountEvent>(OnTurnCount);
    }

    private void OnTurnCount(EventContextBase context)
    {
        IntEventContext incont = context as IntEventContext;
        // Overwrites the counter with the event's value instead of adding to it.
        CurrentScoreBalance.TurnsTaken = incont.IntValue;
    }

    private void OnBattleCleared(EventContextBase context)
    {
        // Profile is read right after Notify, so this relies on the request being filled during
        // the Notify call.
        RequestProfileEventContext profileContext = new RequestProfileEventContext(this, -1);
        Notify<CurrentProfileRequestEvent>(profileContext);

        PlayerProfileScript.EncounterInfo enInfo = profileContext.Profile.GetEncounterInfo(LastBattle.SerializationTag);
        if (enInfo == null)
        {
            Debug.Log("Encounter with tag " + LastBattle.SerializationTag + " was not found.");
            return;
        }

        int currentScore = TotalScore;
        // Only a strictly higher score replaces TopScore and the stored DropCount. The blood
        // reward below is granted whether or not the record was beaten.
        if (currentScore > enInfo.TopScore)
        {
            enInfo.TopScore = currentScore;
            enInfo.DropCount = LastBloodGain;
        }

        int gain = LastBloodGain;
        if (gain > 0)
            GameControl.Instance.Player.BloodManager.BloodAdd(LastBloodGain);
    }

    private void OnBattleStart(EventContextBase context)
    {
        // The event source must be the BattleSystemHub, whose EndType fixes which weights apply
        // for this battle.
        CurrentBattle = context.Source as BattleSystemHub;
        CurrentScoreBalance = new BattleArenaScore(CurrentBattle);
    }

    private void OnBattleEnd(EventContextBase context)
    {
        LastBattle = CurrentBattle;
        CurrentBattle = null;
    }

    [Serializable]
    public class ScoreValuation
    {
        public int EliminationValue;
        public int SurvivalValue;
        public int ReachTargetValue;

        /// <summary>
        /// An unknown end type logs a message and falls back to EliminationValue.
        /// </summary>
        public int GetValue(BattleSystemHub.BattleEndEnum type)
        {
            switch (type)
            {
                case BattleSystemHub.BattleEndEnum.Elimination:
                    return EliminationValue;
                case BattleSystemHub.BattleEndEnum.ReachTarget:
                    return ReachTargetValue;
                case BattleSystemHub.BattleEndEnum.Survival:
                    return SurvivalValue;
                default:
                    break;
            }

            Debug.Log("Unknown type of battle found durring valuation.");

            return EliminationValue;
        }
    }

    [Serializable]
    public class BattleArenaScore
    {
        public BattleSystemHub.BattleEndEnum ArenaType;

        public int PistolDamage;
        public int MeleeDamage;
        public int ExplosiveDamage;
        public int SkillDamage;
        public int BloodGained;
        public int HealthLost;
        public int PotionsUsed;
        public int TurnsTaken;

        public BattleArenaScore(BattleSystemHub battle)
        {
            // The counters start at 0; only the arena type is taken from the battle.
            ArenaType = battle.EndType;
        }

        /// <summary>
        /// Fills every counter with a random int from a fixed range with an exclusive upper bound,
        /// so PotionsUsed becomes 0 or 1.
        /// </summary>
        public void RandomScramble()
        {
            PistolDamage = UnityEngine.Random.Range(0,20);
            MeleeDamage = UnityEngine.Random.Range(0,10);
            ExplosiveDamage = UnityEngine.Random.Range(0,15);
            SkillDamage = UnityEngine.Random.Range(0,20);
            BloodGained = UnityEngine.Random.Range(0, 10);
            HealthLost = UnityEngine.Random.Range(0,15);
            PotionsUsed = UnityEngine.Random.Range(0,2);
            TurnsTaken = UnityEngine.Random.Range(0,20);
        }
    }
}
