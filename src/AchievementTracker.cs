/*
 * Mirrors the player's Steam stats in local fields and sends achievements and stat updates to
 * Steam through the Facepunch client. Start makes this component the singleton and starts a
 * coroutine that waits until the Steam client leaves Offline, then Init copies the stored stat
 * values into the fields if the client is Online. Gameplay code calls the Register methods, and
 * event handlers react to deaths, profile checks and requests to set or clear an achievement.
 * Register methods change the local counter even when offline, but Steam is written only while
 * Status is Online. The Current fields hold per-arena counts that ResetOnArenaStart zeroes and the
 * RegisterMax methods compare against stored maxima.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

using FacepunchClient = Facepunch.Steamworks.Client;

public class AchievementTracker:MyBehaviour {
  /// <summary>
  /// Backing field for Instance. The setter destroys a previous, different component before
  /// replacing it, so the most recent Start wins.
  /// </summary>
  private static AchievementTracker singleton;
  public static AchievementTracker Instance
  {
      get { return singleton; }
      private set
      {
          if(singleton != value && singleton != null)
          {
              Destroy(singleton);
          }
          singleton = value;
      }
  }
  
  /// <summary>
  /// Reads SteamClient.Status directly. Every Steam call in this class is gated on this being
  /// Online.
  /// </summary>
  public SteamClient.ClientStatus Status
  {
    get {return SteamClient.Status;}
  }

  /// <summary>
  /// Local mirrors of Steam stat values, filled by Init and advanced by the event handlers and
  /// Register methods.
  /// </summary>
  [Header("Steam Stats")]
  [ReadOnly]
  public int DeathCount;
  [ReadOnly]
  public int BADeathCount;
  [ReadOnly]
  public int HeadshotKills;
  [ReadOnly]
  public int MeleeDamage;
  [ReadOnly]
  public int BloodSucked;
  [ReadOnly]
  public int SuckCount;
  [ReadOnly]
  public int MaxExplosiveDamage;  
  [ReadOnly]
  public int OverallDamage;
  [ReadOnly]
  public int TotalKills;
  [ReadOnly]
  public int MaxTurnKills;
  [ReadOnly]
  public int MaxApKills;
  /// <summary>
  /// The first three are per-arena working counts cleared by ResetOnArenaStart. The last three are
  /// stored collection bests read in Init and used as floors when the collection stats are written.
  /// </summary>
  [Header("Temp records")]
  [ReadOnly]
  public int CurrentAPExplosiveDamage;
  [ReadOnly]
  public int CurrentTurnKills;
  [ReadOnly]
  public int CurrentAPKills;
  [ReadOnly]
  public int TopMementosCollected;
  [ReadOnly]
  public int TopLegenderyCollected;
  [ReadOnly]
  public int GunsCollected;

  public override void Start () {
    base.Start();
    // Instance is set before the wait starts, so callers can reach the singleton while Steam is
    // still offline.
    Instance = this;
    StartCoroutine(WaitForInit());
  }

  /// <summary>
  /// Polls once per frame until the status is anything other than Offline, then calls Init once.
  /// </summary>
  public IEnumerator WaitForInit()
  {
    while(SteamClient.Status == SteamClient.ClientStatus.Offline)
    {
      yield return null;
    }
    Init();
  }

  /// <summary>
  /// Retrieves stats once the Steam client is no longer offline.
  /// </summary>
  private void Init()
  { 
    // Init runs after any non-Offline status, so if the client reached some state other than
    // Online, nothing is loaded and the fields stay as they were.
    if(Status == SteamClient.ClientStatus.Online)
    {  
      Debug.Log("Stats Initialized");
      DeathCount = FacepunchClient.Instance.Stats.GetInt("death_count");
      BADeathCount = FacepunchClient.Instance.Stats.GetInt("arena_death_count");
      HeadshotKills = FacepunchClient.Instance.Stats.GetInt("headshot_kill_count");
      MeleeDamage = FacepunchClient.Instance.Stats.GetInt("melee_damage_cum");
      SuckCount = FacepunchClient.Instance.Stats.GetInt("blood_suck_count");
      BloodSucked = FacepunchClient.Instance.Stats.GetInt("blood_sucked");
      MaxExplosiveDamage = FacepunchClient.Instance.Stats.GetInt("max_explosive_damage");
      OverallDamage = FacepunchClient.Instance.Stats.GetInt("overall_damage");
      TotalKills = FacepunchClient.Instance.Stats.GetInt("total_kills");
      MaxTurnKills = FacepunchClient.Instance.Stats.GetInt("max_one_turn_kills");
      MaxApKills = FacepunchClient.Instance.Stats.GetInt("max_one_ap_kills");

      TopMementosCollected = FacepunchClient.Instance.Stats.GetInt("mementos_found");
      TopLegenderyCollected = FacepunchClient.Instance.Stats.GetInt("golden_gun_parts");
      GunsCollected = FacepunchClient.Instance.Stats.GetInt("guns_collected");  
    }
  }

  protected override void SubscribeForEvents()
  {
    base.SubscribeForEvents();
    Subscribe<SetSteamAchievementEvent>(OnSetAchievement);
    Subscribe<ClearSteamAchievementEvent>(OnClearAchievement);
    Subscribe<PlayerDiesEvent>(OnPlayerDies);
    Subscribe<CheckProfileForAchievmentsEvent>(OnProfileUpdate);
  }

  private void OnProfileUpdate(EventContextBase context)
  {
    // Expects the event to carry a RequestProfileEventContext. The profile's tags drive every
    // achievement below.
    RequestProfileEventContext prc = context as RequestProfileEventContext;
    PlayerProfileScript profile = prc.Profile; 
    if(Status == SteamClient.ClientStatus.Online)
    {
      // These flags record whether each resolved tag was found, so the both_alive and both_dead
      // checks run only when both storylines are resolved.
      bool SetSullivan = false;
      bool SetRamirez = false;
      //Sullivan resolved
      if(profile.HasTagWithSubstring("sullivan_resolved"))
      {
        FacepunchClient.Instance.Achievements.Trigger("sullivan_settled", true);
        SetSullivan = true;
      }

      //Ramirez resolved
      if(profile.HasTagWithSubstring("ramirez_resolved"))
      {
        FacepunchClient.Instance.Achievements.Trigger("ramirez_settled", true);
        SetRamirez = true;
      }

      //Vanessa dead
      if(profile.HasTagWithSubstring("vanessa_resolved"))
      {
        FacepunchClient.Instance.Achievements.Trigger("vanessa_dead", true);
      }

      //Marshall resolved
      if(profile.HasTagWithSubstring("marshall_resolved"))
      {
        FacepunchClient.Instance.Achievements.Trigger("marshall_settled", true);
      }

      //Both alive/dead
      if(SetRamirez && SetSullivan)
      {
        if(profile.HasTagWithSubstring("Ramirez_alive") && profile.HasTagWithSubstring("Sullivan_alive"))
        {
          FacepunchClient.Instance.Achievements.Trigger("both_alive", true);
        }
        if(profile.HasTagWithSubstring("Ramirez_dead") && profile.HasTagWithSubstring("Sullivan_dead"))
        {
          FacepunchClient.Instance.Achievements.Trigger("both_dead", true);
        }
      }

      //Ending shenanigans
      if(profile.HasTagWithSubstring("game_finished"))
      {
        FacepunchClient.Instance.Achievements.Trigger("the_end", true); 
        // Only the three listed paths give an ending achievement. Any other SelectedPath value
        // gets only the_end.
        switch(profile.SelectedPath)
        {
          case SkillControl.SkillPath.Good:
            FacepunchClient.Instance.Achievements.Trigger("good_end", true);
            break;
          case SkillControl.SkillPath.Bad:
            FacepunchClient.Instance.Achievements.Trigger("bad_end", true);
            break;
          case SkillControl.SkillPath.Ugly:
            FacepunchClient.Instance.Achievements.Trigger("ugly_end", true);
            break;
        }
        //Clear the game finished tag
        TagEventContext tec = new TagEventContext(this, "game_finished");
        // Removing the tag after triggering stops later profile checks from firing the ending
        // achievements again.
        Notify<RemoveTagsEvent>(tec);
      }

      //Home sweet home
      if(profile.HasTagWithSubstring("driftwood1_home_visited") && profile.HasTagWithSubstring("driftwood2_home_visited")
      && profile.HasTagWithSubstring("driftwood3_home_visited") && profile.HasTagWithSubstring("driftwood4_home_visited"))
      {
        FacepunchClient.Instance.Achievements.Trigger("home_sweet_home", true);
      }
    
      //Guns collected
      int guns = GetGunsCollected(profile);
      // Each collection stat is written as the larger of the profile's count and the best read at
      // Init, so a smaller count never lowers it. For example, 7 guns owned against a stored 9
      // writes 9.
      FacepunchClient.Instance.Stats.Set("guns_collected",Mathf.Max(guns,GunsCollected),true);
      //golden gun parts
      int goldengunparts = profile.LegendaryGunPartsFound;
      FacepunchClient.Instance.Stats.Set("golden_gun_parts",Mathf.Max(goldengunparts,TopLegenderyCollected),true);
      //mementos found
      int mementos = profile.CollectiblesFound;
      FacepunchClient.Instance.Stats.Set("mementos_found",Mathf.Max(mementos,TopMementosCollected),true);
      //Perfect score arenas
      FacepunchClient.Instance.Stats.Set("perfect_score_arenas",GetPerfectScoreArenas(profile),true);
    }
  }

  private void OnPlayerDies(EventContextBase context)
  {
    PlayerDiesEventContext pdec = context as PlayerDiesEventContext;
    // Small deaths are ignored. Other deaths raise DeathCount even offline, while the arena
    // counter advances only when online and an arena is active.
    if(!pdec.SmallDeath)
    {
      DeathCount++;
      if(Status == SteamClient.ClientStatus.Online)
      {
        FacepunchClient.Instance.Stats.Set("death_count",DeathCount,true);
        if(BattleArenaInputController.Instance.CurrentBattleArena != null)
        {
          //For a funny achievement about dying multiple times during battle
          BADeathCount++;
          FacepunchClient.Instance.Stats.Set("arena_death_count",BADeathCount,true);
        }
      }
    }
  }

  private void OnClearAchievement(EventContextBase context)
  {
    SteamAchievementEventContext sec = context as SteamAchievementEventContext;
    if(Status == SteamClient.ClientStatus.Online)
    {
      FacepunchClient.Instance.Achievements.Reset(sec.AchievementID);
    }
  }

  private void OnSetAchievement(EventContextBase context)
  {
    SteamAchievementEventContext sec = context as SteamAchievementEventContext;
    
    if(Status == SteamClient.ClientStatus.Online)
    {
      FacepunchClient.Instance.Achievements.Trigger(sec.AchievementID, true);
    }
  }

  public void RegisterHeadShotKill()
  {
    HeadshotKills++;
    if(Status == SteamClient.ClientStatus.Online)
    {
      FacepunchClient.Instance.Stats.Set("headshot_kill_count",HeadshotKills,true);
    }
  }

  public void RegisterMeleeDamage(int damage)
  {
    MeleeDamage += damage;
    if(Status == SteamClient.ClientStatus.Online)
    {
      FacepunchClient.Instance.Stats.Set("melee_damage_cum",MeleeDamage,true);
    }
  }

  public void RegisterBloodSucked(int amount)
  {
    // SuckCount counts calls and BloodSucked sums the amounts. For example, calls with 5 and then
    // 3 give 2 and 8.
    SuckCount++;
    BloodSucked += amount;
    if(Status == SteamClient.ClientStatus.Online)
    {
      FacepunchClient.Instance.Stats.Set("blood_sucked",BloodSucked,true);
      FacepunchClient.Instance.Stats.Set("blood_suck_count",SuckCount,true);
    }
  }

  /// <summary>
  /// Writes Steam only when the current arena's explosive damage is strictly above the stored
  /// maximum. Callers fill CurrentAPExplosiveDamage first, since this method never changes it.
  /// </summary>
  public void RegisterMaxExplosiveDamage()
  {
    if(MaxExplosiveDamage < CurrentAPExplosiveDamage)
    {
      MaxExplosiveDamage = CurrentAPExplosiveDamage;
      if(Status == SteamClient.ClientStatus.Online)
      {
        FacepunchClient.Instance.Stats.Set("max_explosive_damage",MaxExplosiveDamage,true);
      }
    }
  }

  public void RegisterOverallDamage(int damage)
  {
    OverallDamage += damage;
    if(Status == SteamClient.ClientStatus.Online)
    {
      FacepunchClient.Instance.Stats.Set("overall_damage",OverallDamage,true);
    }
  }

  /// <summary>
  /// Same strict-maximum rule, applied to the per-turn count that RegisterKill increments.
  /// </summary>
  public void RegisterMaxTurnKills()
  {
    if(MaxTurnKills < CurrentTurnKills)
    {
      MaxTurnKills = CurrentTurnKills;
      if(Status == SteamClient.ClientStatus.Online)
      {
        FacepunchClient.Instance.Stats.Set("max_one_turn_kills",MaxTurnKills,true);
      }
    }
  }

  /// <summary>
  /// Zeroes the per-arena counts so the maximum checks don't compare against counts left over from
  /// an earlier arena.
  /// </summary>
  public void ResetOnArenaStart()
  {
    CurrentAPKills = 0;
    CurrentTurnKills = 0;
    CurrentAPExplosiveDamage = 0;
  }

  public void RegisterMaxAPKills()
  {
    if(MaxApKills < CurrentAPKills)
    {
      MaxApKills = CurrentAPKills;
      if(Status == SteamClient.ClientStatus.Online)
      {
        FacepunchClient.Instance.Stats.Set("max_one_ap_kills",MaxApKills,true);
      }
    }
  }

  /// <summary>
  /// One kill advances the lifetime total and both per-arena counts. Only the total is written
  /// here; the maxima are written by RegisterMaxTurnKills and RegisterMaxAPKills.
  /// </summary>
  public void RegisterKill()
  {
    TotalKills++;
    CurrentAPKills++;
    CurrentTurnKills++;
    if(Status == SteamClient.ClientStatus.Online)
    {
      FacepunchClient.Instance.Stats.Set("total_kills",TotalKills,true);
    }
  }

  /// <summary>
  /// Counts non-NPC encounters across all chapters whose DropCount is above 2. For example, non-NPC
  /// drop counts of 3, 2 and 5 give 2.
  /// </summary>
  public int GetPerfectScoreArenas(PlayerProfileScript profile)
  {
    int perfectCount = 0;
    foreach(var kvp in profile.ChapterEncounters)
    {
      for(int i = 0; i < kvp.Value.Encounters.Length; i++)
      {
        if(kvp.Value.Encounters[i].IsNPC)
        {
          continue;
        }
        if(kvp.Value.Encounters[i].DropCount > 2)
        {
          perfectCount++;
        }
      }
    }
    return perfectCount;
  }

  /// <summary>
  /// Counts only the WeaponsOwned entries whose value is true.
  /// </summary>
  public int GetGunsCollected(PlayerProfileScript profile)
  {
    int gunCount = 0;
    foreach(var kvp in profile.WeaponsOwned)
    {
      if(kvp.Value)
      {
        gunCount++;
      }
    }
    return gunCount;
  }
}
