/*
 * Tracks which stage of a turn-based battle the player's controls are in as one ArenaState value,
 * and moves it on as battle, turn, action, tutorial and input events arrive through the
 * subscriptions. Every change of ArenaState is broadcast as a BattleArenaStateChangeEvent. Several
 * handlers gate input by comparing ArenaState against ranges of the enum, so enum order is part of
 * the behaviour. CurrentBattleArena is set when a battle is entered and cleared when it ends. It
 * is used to answer HUD and allowed-action requests by filling the request context in place. Stick
 * and mouse input steer the action wheel only while it is open.
 */
using UnityEngine;
using System.Collections;

public class BattleArenaInputController : SystemHubBase
{
	/// <summary>
	/// Member order matters: OnRadialOpen refuses input from DynamiteTicking onward, OnCloseAll
	/// only acts from NoActionSelected up to just before DynamiteTicking, and OnTruimphScreen
	/// treats everything strictly between RadialMenuOpen and DynamiteTicking as a selected action
	/// to cancel, so inserting or reordering members shifts all of these ranges.
	/// </summary>
	public enum BattleArenaGUIState
	{
		None,
		EntryText,
		EnemyTurn,
		NoActionSelected,
		// Never set: InputManager compares ArenaState with it by order (up to here Escape pauses).
		VictoryBoxOpen,
		RadialMenuOpen,
		MoveSelected,
		ShootSelected,
		SkillSelected,
		MeleeSelected,
		BloodsuckSelected,
		DynamiteSelected,
		HealSelected,
		ReloadSelected,
		InteractSelected,
		// Never set: order bounds of the player's action states, read by SelectedActionButtonTipsController
		// (end-turn hold), BattleBannersManager (your-turn banner) and InputManager (Escape closes popups).
		ShowingConstraints,
		StartBattle,
		PlayerSelectBountyBoard,
		DynamiteTicking,
		AirStrikeTicking,
		ReinforcementsComing,
		SummaryScreen
	}

	/// <summary>
	/// The explicit values pin Bloodsuck1, Bloodsuck2 and Bloodsuck3 to 11, 12 and 13 and
	/// TutorialEnd to 50, while the first six members take 0 to 5.
	/// </summary>
	public enum BattleArenaTutorialState
	{
		Empty,
		HUD,
		AP,
		ActionWheel,
		ActionSelect,
		MovementAction,
		Bloodsuck1 = 11,
		Bloodsuck2,
		Bloodsuck3,
		TutorialEnd = 50
	}

    private static BattleArenaInputController singleton = null;
	public static BattleArenaInputController Instance
	{
		get { return singleton; }
		// Null and the current instance are ignored; otherwise the previous instance's whole
		// GameObject is destroyed, so the last controller to run Start is the one kept.
		set
		{
            if (value == null || value == singleton) { return; }
            if (singleton != null) { Destroy(singleton.gameObject); }
            singleton = value;
		}
	}

	[SerializeField]
	private BattleArenaGUIState arenaState = BattleArenaGUIState.None;
	public BattleArenaGUIState ArenaState
	{
		get { return arenaState; }
		set 
		{ 
			// Setting the same value sends nothing. The event carries the new and the old state
			// and is sent before the field changes, so listeners reading ArenaState during the
			// notification still see the old value.
			if(arenaState == value) { return; }
			Notify<BattleArenaStateChangeEvent>(new BattleArenaStateChangeEventContext(this, value, arenaState), false);
			arenaState = value;
		}
	}

	/// <summary>
	/// Copy of the tutorial step taken from tutorial events; OnTutorialContinue checks it to
	/// confirm the movement step.
	/// </summary>
	[ReadOnly]
	public BattleArenaTutorialState TutorialState = BattleArenaTutorialState.Empty;

	public BattleSystemHub CurrentBattleArena;
	// sprites for reload weapon button displaying reload icon for base wapon
	[Header("Reload Sprites")]
	public Sprite DefaultReloadEnabledSprite;
	public Sprite DefaultReloadDisabledSprite;

	/// <summary>
	/// Processed wheel direction: a unit vector when it comes from the mouse, or derived from
	/// StickDirectionRaw when it comes from the stick.
	/// </summary>
	Vector2 StickDirection;
	/// <summary>
	/// Latest stick axis readings; each axis event overwrites only its own component, so the other
	/// keeps its last value.
	/// </summary>
	Vector2 StickDirectionRaw;

	Coroutine RadialMenuUpdateCoroutine;

	/// <summary>
	/// Starts true so the movement tutorial is not requested outside a tutorial; OnTutorialStart
	/// clears it and leaving the MovementAction step sets it again.
	/// </summary>
	public bool MovementTutorialConfirmed = true;

	override public void Start()
	{
		base.Start();
		Instance = this;
		StickDirection = Vector2.zero;
	}

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		Subscribe<BattleEnteredEvent>(OnBattleStart);
		Subscribe<BattleEndsEvent>(OnBattleEnd);
		Subscribe<InputOpenActionMenuEvent>(OnRadialOpen);
		Subscribe<InputCloseAllArenaEvent>(OnCloseAll);
		Subscribe<InputHorizontalEvent>(OnHorizontal);
		Subscribe<InputVerticalEvent>(OnVertical);
		Subscribe<InputMousePositionEvent>(OnMousePosChange);
		Subscribe<ActionChangedEvent>(OnActionChange);
		Subscribe<EndTurnPressedEvent>(OnEndTurn);
		Subscribe<ActorChangesEvent>(OnActorChange);
		Subscribe<AllowedActionsRequestEvent>(OnActionRequest);
		Subscribe<ActionConfirmedEvent>(OnActionConfirm);
		Subscribe<PlayerEntersBlockingStateEvent>(OnBlockInput);
		Subscribe<ArenaInputBlockEndEvent>(OnUnblockInput);
		Subscribe<NewGameClickedEvent>(OnNewGameClick);
		Subscribe<LoadDriftwoodEvent>(OnNewGameClick);
		Subscribe<TutorialStartsEvent>(OnTutorialStart);
		Subscribe<TutorialContinueEvent>(OnTutorialContinue);
		Subscribe<HUDDataRequestEvent>(OnHudRequest);
		Subscribe<ShowSummaryScreenEvent>(OnTruimphScreen);
		Subscribe<KillAllEnemiesEvent>(KillAllEnemies);
	}

	void OnTruimphScreen(EventContextBase context)
	{
		// A selected action is cancelled first, or an open wheel is hidden. SummaryScreen lies
		// past DynamiteTicking, so afterwards wheel and close-all input are ignored.
		if (ArenaState > BattleArenaGUIState.RadialMenuOpen && ArenaState < BattleArenaGUIState.DynamiteTicking)
		{
			Notify<ActionCancelEvent>(new EventContextBase(this), false);
		}
		else if (ArenaState == BattleArenaGUIState.RadialMenuOpen)
		{
			Notify<ToggleTBControlsEvent>(new ActionWheelToggleEventContext(this, false, CurrentBattleArena.ActorManager.PlayerActor), false);
		}
		ArenaState = BattleArenaGUIState.SummaryScreen;
	}

	void OnHudRequest(EventContextBase context)
	{
		// Nothing is sent back; the caller reads the filled context. It stays unfilled while no
		// battle or player exists.
		HUDDataEventContext hudContext = context as HUDDataEventContext;
		if (CurrentBattleArena == null) { return; }
		PlayerActor player = CurrentBattleArena.ActorManager.PlayerActor;
		if (player == null) { return; }
		hudContext.CurrentHealth = player.CurrentHealth;
		hudContext.MaxHealth = player.MaxHealth;
		AmmoInfoEventContext playerAmmo = player.AmmoInfo;
		hudContext.CurrentAmmo = playerAmmo.PrimaryShotCount;
		hudContext.MaxAmmo = playerAmmo.MaxPrimaryShot;
		// An AceActor shows a fixed 0 of 3; other players show their blood out of 6.
		if (player is AceActor)
		{
			hudContext.CurrentMana = 0;
			hudContext.MaxMana = 3;
		}
		else
		{
			hudContext.CurrentMana = player.CurrentBlood;
			hudContext.MaxMana = 6;
		}
	}

	void KillAllEnemies(EventContextBase context) 
	{
		if (CurrentBattleArena != null)
		{
			CurrentBattleArena.KillAllEnemies();
		}
	}

	void OnUnblockInput(EventContextBase context)
	{
		if (CurrentBattleArena != null)
		{
			AnimationInputBlock = false;
		}
	}

	void OnBlockInput(EventContextBase context)
	{
		// Ignored outside a battle. While AnimationInputBlock is true, OnRadialOpen and OnCloseAll
		// do nothing.
		if (CurrentBattleArena != null)
		{
			AnimationInputBlock = true;
		}
	}

	void OnTutorialContinue(EventContextBase context)
	{		
		TutorialEventContext tutContext = context as TutorialEventContext;
		// Leaving the MovementAction step marks movement as confirmed, so later Move selections
		// stop requesting the movement tutorial; then the step from the event is adopted.
		switch (TutorialState)
		{	
		case BattleArenaTutorialState.MovementAction:
			MovementTutorialConfirmed = true;
			break;
		}
		TutorialState = tutContext.CurrentState;		
	}

	void OnTutorialStart(EventContextBase context)
	{
		TutorialEventContext tutContext = context as TutorialEventContext;
		TutorialState = tutContext.CurrentState;
		// The next Move selection will now set the MovementAction step and request its tutorial.
		MovementTutorialConfirmed = false;
	}

	void OnBattleEnd(EventContextBase context)
	{
		CurrentBattleArena = null;
	}

	void OnNewGameClick(EventContextBase context)
	{
		if (CurrentBattleArena != null)
		{
			CurrentBattleArena.EndBattle();
		}
	}

	// called when vertical axis on stick is moved
	void OnVertical(EventContextBase context)
	{
		if (ArenaState == BattleArenaGUIState.RadialMenuOpen && InputManager.Instance.ControllerConnected)
		{
			// read raw input from joystick axis
			InputEventContext inputContext = context as InputEventContext;
			// save only raw value in Y coordinates for scaling whole direction vector
			StickDirectionRaw.y = inputContext.FloatValue;
			NotifyRadialUpdate();
		}
	}

	// call when horizontal axis on stick is moved
	void OnHorizontal(EventContextBase context)
	{
		if (ArenaState == BattleArenaGUIState.RadialMenuOpen && InputManager.Instance.ControllerConnected)
		{
			// read raw input from joystick axis
			InputEventContext inputContext = context as InputEventContext;
			// save raw value for scaling later
			StickDirectionRaw.x = inputContext.FloatValue;
			NotifyRadialUpdate();
		}
	}

	void OnMousePosChange(EventContextBase context)
	{
		InputMousePositionEventContext posContext = context as InputMousePositionEventContext;
		// check if radial menu is open
		if (ArenaState == BattleArenaGUIState.RadialMenuOpen)
		{  
			// calculate relative offset of mouse position from the center of the screen
			var c = new Vector2(Screen.width / 2.0f, Screen.height / 2.0f);
			// On a 1920x1080 screen a mouse at (1280, 540) gives offset (320, 0) and direction (1,
			// 0). Unlike the stick path there is no dead zone, and the exact centre gives a zero
			// vector.
			Vector2 offset = posContext.MousePosition - c;
			StickDirection = offset.normalized;
			Notify<RadialMenuPositionEvent>(new RadialMenuPositionEventContext(this, StickDirection), false);
		}
	}

	private bool AnimationInputBlock = false;

	void OnActionConfirm(EventContextBase context)
	{
		ArenaState = BattleArenaGUIState.NoActionSelected;
	}

	void OnActionRequest(EventContextBase context)
	{
		if(CurrentBattleArena == null) {return;}
		// Uses the current actor rather than PlayerActor, so during an enemy turn the request is
		// left unfilled.
		PlayerActor player = CurrentBattleArena.ActorManager.CurrentActor as PlayerActor;
		if (player == null) { return; }
		AllowedActionsRequestEventContext actionContext = context as AllowedActionsRequestEventContext;
		actionContext.ActionMask = player.GetAllowedActions();
		actionContext.PrimaryWeapon = player.PrimaryWeapon;
		// get reloading sprites from player weapon if weapon contains it
		actionContext.ReloadEnabledSprite = player.PrimaryWeapon.ReloadEnabledSprite != null ? player.PrimaryWeapon.ReloadEnabledSprite : DefaultReloadEnabledSprite;
		actionContext.ReloadDisabledSprite = player.PrimaryWeapon.ReloadDisabledSprite != null ? player.PrimaryWeapon.ReloadDisabledSprite : DefaultReloadDisabledSprite;
		actionContext.MeleeAttackSprite = player.MeleeAttackSprite;
		actionContext.InteractObject = player.ArenaInteractableObject;
		actionContext.Skills = player.GetSkills();
	}
	
	void OnActorChange(EventContextBase context)
	{
		ActorEventContext actorContext = context as ActorEventContext;
		// A player actor starts with no action chosen; any other actor means the enemy turn, and
		// an open wheel is hidden before the state changes.
		if (actorContext.CurrentActor is PlayerActor)
		{
			ArenaState = BattleArenaGUIState.NoActionSelected;
		}
		else
		{
			if(ArenaState == BattleArenaGUIState.RadialMenuOpen)
			{
				Notify<ToggleTBControlsEvent>(new ActionWheelToggleEventContext(this, false, CurrentBattleArena.ActorManager.PlayerActor), false);
			}
			ArenaState = BattleArenaGUIState.EnemyTurn;
		}
	}

	void OnEndTurn(EventContextBase context)
	{
		if (ArenaState == BattleArenaGUIState.RadialMenuOpen)
		{
			Notify<ToggleTBControlsEvent>(new ActionWheelToggleEventContext(this, false, CurrentBattleArena.ActorManager.PlayerActor), false);
		}		
	}

	void OnCloseAll(EventContextBase context)
	{
		// Entry text, enemy turn, ticking and summary states are left alone, as is any state while
		// input is blocked.
		if (ArenaState >= BattleArenaGUIState.NoActionSelected && ArenaState < BattleArenaGUIState.DynamiteTicking && !AnimationInputBlock)
		{
			if(ArenaState == BattleArenaGUIState.RadialMenuOpen)
			{
				Notify<ToggleTBControlsEvent>(new ActionWheelToggleEventContext(this, false, CurrentBattleArena.ActorManager.PlayerActor), false);
			}
			// A skill that cannot be cancelled only drops its target and stays in SkillSelected;
			// every other case, an open wheel included, sends ActionCancelEvent and returns to
			// NoActionSelected.
			if(ArenaState == BattleArenaGUIState.SkillSelected && !CurrentBattleArena.ActorManager.PlayerActor.ActiveSkill.CanCancelSkill)
			{
				CurrentBattleArena.ActorManager.PlayerActor.ActiveSkill.CancelTarget();
			}
			else
			{
				Notify<ActionCancelEvent>(new EventContextBase(this), false);
				ArenaState = BattleArenaGUIState.NoActionSelected;				
			}
		}
	}

	void OnActionChange(EventContextBase context)
	{
		ActionChangedEventContext actionContext = context as ActionChangedEventContext;
		// The four skill slots share SkillSelected; None only logs and leaves ArenaState as it is.
		switch (actionContext.NewAction)
		{
			case TurnBasedControlComponent.ActionType.Move:
				ArenaState = BattleArenaGUIState.MoveSelected;
				if (!MovementTutorialConfirmed)
				{
					TutorialState = BattleArenaTutorialState.MovementAction;
					Notify<ActionTutorialRequestEvent>(new TutorialEventContext(this, BattleArenaTutorialState.MovementAction), false);
				}
				break;
            case TurnBasedControlComponent.ActionType.Bloodsuck:
                ArenaState = BattleArenaGUIState.BloodsuckSelected;
                break;
			case TurnBasedControlComponent.ActionType.Dynamite:
				ArenaState = BattleArenaGUIState.DynamiteSelected;
				break;
			case TurnBasedControlComponent.ActionType.Heal:
				ArenaState = BattleArenaGUIState.HealSelected;
				break;
			case TurnBasedControlComponent.ActionType.Melee:
				ArenaState = BattleArenaGUIState.MeleeSelected;
				break;
			case TurnBasedControlComponent.ActionType.Reload:
				ArenaState = BattleArenaGUIState.ReloadSelected;
				break;
			case TurnBasedControlComponent.ActionType.Shoot:
				ArenaState = BattleArenaGUIState.ShootSelected;
				break;
			case TurnBasedControlComponent.ActionType.Skill1:
			case TurnBasedControlComponent.ActionType.Skill2:
			case TurnBasedControlComponent.ActionType.Skill3:
			case TurnBasedControlComponent.ActionType.Skill4:
				ArenaState = BattleArenaGUIState.SkillSelected;
				break;
			case TurnBasedControlComponent.ActionType.InteractObject:
				ArenaState = BattleArenaGUIState.InteractSelected;
				break;
			case TurnBasedControlComponent.ActionType.None:
				Debug.Log("Something happend somewhere!!!");
				break;
		}
    }

	void OnBattleStart(EventContextBase context)
	{
		// An as-cast, so a source of another type leaves CurrentBattleArena null. EntryText keeps
		// the wheel from opening until another handler moves the state on.
		CurrentBattleArena = context.Source as BattleSystemHub;
        ArenaState = BattleArenaGUIState.EntryText;
	}

	void OnRadialOpen(EventContextBase context)
	{
		if (CurrentBattleArena == null || ArenaState == BattleArenaGUIState.EntryText || ArenaState == BattleArenaGUIState.EnemyTurn || ArenaState >= BattleArenaGUIState.DynamiteTicking || AnimationInputBlock)
			return;        
        // Opening from any allowed state, an already selected action included, goes straight to
        // RadialMenuOpen; a second press returns to NoActionSelected. The state is set before the
        // toggle event is sent.
        if (ArenaState != BattleArenaGUIState.RadialMenuOpen)
        {			
			ArenaState = BattleArenaGUIState.RadialMenuOpen;
			Notify<ToggleTBControlsEvent>(new ActionWheelToggleEventContext(this, true, CurrentBattleArena.ActorManager.PlayerActor), false);			
        }
        else
        {
			ArenaState = BattleArenaGUIState.NoActionSelected;
			Notify<ToggleTBControlsEvent>(new ActionWheelToggleEventContext(this, false, CurrentBattleArena.ActorManager.PlayerActor), false);
        }
	}

	/// <summary>
	/// Vector2.Angle is unsigned (0 to 180 degrees), so the sine is never negative and y takes its
	/// sign from the raw y, while the cosine carries the x sign. Raw (0.6, -0.8) gives about 53.13
	/// degrees, x = 0.6 * 0.6 = 0.36 and y = 0.8 * -0.8 = -0.64, magnitude about 0.73, so it is
	/// sent. Raw (0.3, 0) gives (0.3, 0), below 0.35, and is dropped; a centred stick gives zero.
	/// </summary>
	public void NotifyRadialUpdate()
	{
		// get normalized direction vector
		var newDirection = StickDirectionRaw.normalized;
		// get angle between X AXIS - and direction vector
		var angle = Vector2.Angle(newDirection, Vector2.right) * Mathf.Deg2Rad; //radians
		// project X and Y coordinates by angle controlled by raw input in X coordinate
		StickDirection.x = Mathf.Cos(angle) * Mathf.Abs(StickDirectionRaw.x);
		StickDirection.y = Mathf.Sin(angle) * StickDirectionRaw.y;
		// notify update radial menu positions
		if (StickDirection.magnitude > 0.35f)
		{
			Notify<RadialMenuPositionEvent>(new RadialMenuPositionEventContext(this, StickDirection), false);	
		}
	}

	// update radial menu position - call every frame until cancel state
	public IEnumerator UpdateRadialMenuInput()
	{
		// Repeats the NotifyRadialUpdate calculation once per frame; the loop never ends on its
		// own, so it runs until its runner stops it.
		while (true)
		{
			var newDirection = StickDirectionRaw.normalized;
			var angle = Vector2.Angle(newDirection, Vector2.right) * Mathf.Deg2Rad;
			StickDirection.x = Mathf.Cos(angle) * Mathf.Abs(StickDirectionRaw.x);
			StickDirection.y = Mathf.Sin(angle) * StickDirectionRaw.y;
			if (StickDirection.magnitude > 0.35f)
			{
				Notify<RadialMenuPositionEvent>(new RadialMenuPositionEventContext(this, StickDirection), false);
			}
			yield return null;
		}
	}
}
