/*
 * Turns raw keyboard, mouse and joystick state into game-wide input events, choosing which inputs
 * to read from the current GUI view mode and whether a controller is connected. Update refreshes
 * the connection state, runs the mode-independent utility controls, then hands control to one
 * per-mode handler unless a cinematic is playing or a view-mode change happened less than
 * GUIInputBlock seconds ago. The view mode, tutorial state, GUI stage and cinematic flag are not
 * read from the scene; they are set only by event handlers registered in SubscribeForEvents.
 * Edge-triggered actions (shoot, draw weapon, skills, show health) keep flags between frames, and
 * three coroutines clear the temporary blocks and the delayed controller holster. Bindings must be
 * registered by name before any handler polls them, which Start does through RegisterWindowsKeys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Input manager. This object is responsible for comparing inputs from the
/// buttons/axis in the game and sending out InputEvents, so that any
/// object is able to register for them.
/// </summary>
public class InputManager : MyBehaviour
{
	/// <summary>
	/// Number of seconds inbetween GUI inputs
	/// </summary>	
	public const float GUIInputBlock = 0.2f;

	/// <summary>
	/// Instance of InputManager.
	/// This is (essentially) a singleton object.
	/// </summary>
	public static InputManager Instance;

	/// <summary>
	/// The tutorial state.
	/// </summary>
	[ReadOnly]
	public BattleArenaInputController.BattleArenaTutorialState TutorialState;

	/// <summary>
	/// Mouse Y positions below this number are considered to be 0.
	/// </summary>
	public float MouseYCutoffThreshold = 0.02f;

	/// <summary>
	/// The holster on controller delay in seconds.
	/// </summary>	
	public float HolsterControllerDelay = 0.2f;

	/// <summary>
	/// The dead zone size, which is relative to the field. (so 1 -> 50% of field, 0.5-> 25% of field)
	/// </summary>
	public float DeadZoneSize = 0.25f;

	/// <summary>
	/// The quadratic interpolation size, which is relative (and added on top of) the dead zone.
	/// </summary>
	public float QuadraticInterpolationSize = 0.25f;

	/// <summary>
	/// The quadratic interpolation parameter.
	/// </summary>
	public float QuadraticInterpolationParameter = 1.5f;

	/// <summary>
	/// Whether or not the current controller is connected.
	/// </summary>
	private bool CurrentIsControllerConnected = false;

	///<summary>
	/// Previous frame value of: IsControllerConnected().
	/// </summary>	
	private bool PreviousIsControllerConnected = false;

	/// <summary>
	/// Whether or not the shooting axis is allowed to fire its button. 
	/// This is done to to only trigger the button once when the trigger
	/// is pulled, rather than tangle with holding it down.
	/// </summary>
	private bool shootingAxisAllowed = true;

	/// <summary>
	/// Same as the shooting axis, but for the draw weapon axis (for controllers).
	/// </summary>
	private bool drawWeaponAxisAllowed = true;

	/// <summary>
	/// The GUI view mode, which controls what inputs are accepted while
	/// in the game (e.g. MainMenu shouldn't react to jump buttons).
	/// </summary>
	private GUIControl.GameViewMode ViewMode;

	/// <summary>
	/// Makes sure input controller notification is called the first time the gameview is called at least once while not using controller.
	/// </summary>	
	private bool ForceNotificationOfController = true;

	/// <summary>
	/// The skill buttons are "press and hold", fire continuously. This keeps track of whether a skill has
	/// just been clicked.
	/// </summary>	
	private bool[] BlockSkillButtons = new bool[4];

	/// <summary>
	/// GUI stage
	/// </summary>	
	private int Stage = 0;

	/// <summary>
	/// True if cinematic is playing.
	/// </summary>	
	private bool CinematicPlaying = false;

	/// <summary>
	/// Controller holster coroutine handle
	/// </summary>	
	private Coroutine HolsterOnController = null;

	/// <summary>
	/// True if the inputs are blocked. Used to disable inputs temporarily.
	/// </summary>	
	private bool BlockInputs = false;

	/// <summary>
	/// True if game view is blocked.
	/// </summary>	
	private bool GameViewBlock = false;

	/// <summary>
	/// True if health axis is shown
	/// </summary>	
	private bool ShowHealthAxis;

	/// <summary>
	/// Gets the controller connected status.
	/// </summary>
	/// <value>The controller connected status.</value>
	public bool ControllerConnected { get { return CurrentIsControllerConnected; } }

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		// An existing Instance is only reported. The next line still overwrites it, so whichever
		// InputManager runs Awake last becomes the static Instance.
		if (Instance != null)
		{
			Debug.LogError("Multiple instances of InputManager!");
		}

		Instance = this;
	}

	/// <summary>
	/// Start is called before the first frame update
	/// </summary>
	public override void Start()
	{
		base.Start();

		// Start registers only the Windows layout. RegisterMaxOsXKeys is a separate public method
		// that rebinds many of the same names with other joystick numbers.
		RegisterWindowsKeys();
		// The force flag starts true, so this first check always sends the connection event and
		// then clears the flag.
		CheckForControllerConnectedAndNotify();
		// Raising the flag again after the first check makes the first Update's check send the
		// connection event a second time, even when nothing has changed in between.
		ForceNotificationOfController = true;
	}

	/// <summary>
	/// Update is executed once per frame.
	/// Check some buttons, add them to the event list.
	/// </summary>
	public override void Update()
	{
		base.Update();
		// This runs before any handler so that ControllerConnected and
		// CurrentIsControllerConnected describe this frame for every check below.
		CheckForControllerConnectedAndNotify();
		// Utility controls such as pause, dialogue advance and editor cheats run before the early
		// return. They therefore still work while a cinematic plays or the view-change block is
		// active.
		ProcessUtilityControls();

		// GameViewBlock stays true for GUIInputBlock seconds after each real view-mode change.
		// During those 0.2 s the new mode receives no mode-specific input.
		if (CinematicPlaying || GameViewBlock)
			return;

		// A mode without a case here, such as Dialogue, gets no per-mode processing; Dialogue's
		// one input is read in ProcessUtilityControls instead.
		switch (ViewMode)
		{
			case GUIControl.GameViewMode.MainMenu:
				ProcessMenuInputs();
				break;

			case GUIControl.GameViewMode.InGameFree:
				// Free roaming picks the controller or keyboard path from the cached connection
				// state.
				processRealtimeInput();
				
				break;

			case GUIControl.GameViewMode.BattleArena:
				// Combat input also checks the four skill buttons after either device path.
				ProcessCombatInput(); break;

			case GUIControl.GameViewMode.GunShop:
				GunshopControls(); break;

			case GUIControl.GameViewMode.Cutscene:
				processCutsceneInputs(); break;

			case GUIControl.GameViewMode.BountyBoard:
				ProcessBountyBoardControls(); break;

			case GUIControl.GameViewMode.SummaryScreen:
				SummaryScreenControls();
				break;

			case GUIControl.GameViewMode.PauseMenu:
				PauseMenuControls();
				break;

			case GUIControl.GameViewMode.PreLevelScreen:
				PreLevelControls();
				break;

			case GUIControl.GameViewMode.DeadOrAlive:
				DeadOrAliveControls();
				break;

			case GUIControl.GameViewMode.Memento:
				MementoControls();
				break;
		}
	}

	/// <summary>
	/// Registers the windows keys.
	/// Keys are CASE SENSITIVE. Axes are not.
	/// </summary>
	public void RegisterWindowsKeys()
	{
		// Aiming
		InputControl.setKey("AimLeft", KeyCode.None, KeyCode.None, new JoystickInput(JoystickAxis.Axis4Negative, Joystick.AllJoysticks));
		InputControl.setKey("AimRight", KeyCode.None, KeyCode.None, new JoystickInput(JoystickAxis.Axis4Positive, Joystick.AllJoysticks));
		InputControl.setKey("AimDown", KeyCode.None, KeyCode.None, new JoystickInput(JoystickAxis.Axis5Negative, Joystick.AllJoysticks));
		InputControl.setKey("AimUp", KeyCode.None, KeyCode.None, new JoystickInput(JoystickAxis.Axis5Positive, Joystick.AllJoysticks));
		// setAxis builds a named axis from two key names that are already registered. Each key
		// pair must therefore be set before the axis that combines them, and GetAxis later reads
		// these composed names.
		InputControl.setAxis("AimHorizontal", "AimLeft", "AimRight");
		InputControl.setAxis("AimVertical", "AimUp", "AimDown");

		// Movement buttons
		InputControl.setKey("Bloodsucking/Back", KeyCode.Escape,new JoystickInput(JoystickButton.Button2, Joystick.AllJoysticks));
		// Several names share physical inputs. For example Space and joystick Button1 drive
		// ConfirmMenu, Jump/Continue, NextDialogueMsg, TutorialNext and MenuConfirm. Which one
		// takes effect depends on which view mode's handler is polling in that frame.
		InputControl.setKey("ConfirmMenu", KeyCode.Space, new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));
		InputControl.setKey("Left", KeyCode.A, KeyCode.LeftArrow, new JoystickInput(JoystickAxis.Axis1Negative, Joystick.AllJoysticks));
		InputControl.setKey("Right", KeyCode.D, KeyCode.RightArrow, new JoystickInput(JoystickAxis.Axis1Positive, Joystick.AllJoysticks));
		InputControl.setKey("Up", KeyCode.W, KeyCode.UpArrow, new JoystickInput(JoystickAxis.Axis2Negative, Joystick.AllJoysticks));
		InputControl.setKey("Down", KeyCode.S, KeyCode.DownArrow, new JoystickInput(JoystickAxis.Axis2Positive, Joystick.AllJoysticks));
		InputControl.setAxis("Horizontal", "Left", "Right");
		InputControl.setAxis("Vertical", "Down", "Up");
		InputControl.setKey("Sprint", KeyCode.LeftShift, KeyCode.RightShift, new JoystickInput(JoystickButton.Button3, Joystick.AllJoysticks));
		InputControl.setKey("Jump/Continue", KeyCode.Space, KeyCode.None, new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));
		InputControl.setKey("Glide", KeyCode.LeftAlt, new JoystickInput(JoystickButton.Button2, Joystick.AllJoysticks));
		// LedgePullUp has a joystick input only, passed in the first slot with the other two left
		// null. Because it shares Button1 with Jump/Continue, a controller press raises both the
		// jump and ledge events.
		InputControl.setKey("LedgePullUp", new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks),null,null);

		// On a controller, DrawWeapon and Shoot are bound to the positive halves of joystick axes
		// 9 and 10 rather than to buttons. The analogue inputs are still queried through
		// GetButtonDown and GetButtonUp.
		InputControl.setKey("DrawWeapon", MouseButton.Right, KeyCode.None,new JoystickInput(JoystickAxis.Axis9Positive, Joystick.AllJoysticks));
		InputControl.setKey("Shoot", MouseButton.Left, KeyCode.None,new JoystickInput(JoystickAxis.Axis10Positive, Joystick.AllJoysticks));
		InputControl.setKey("Reload", KeyCode.R, KeyCode.None, new JoystickInput(JoystickButton.Button6, Joystick.AllJoysticks));
		InputControl.setKey("HealthPotion",KeyCode.F, new JoystickInput(JoystickButton.Button2, Joystick.AllJoysticks));
		InputControl.setKey("DynamiteUse",KeyCode.Q, KeyCode.None, new JoystickInput(JoystickButton.Button5, Joystick.AllJoysticks));

		// SkillItemSelectNext and SkillItemSelectPrev use the two halves of joystick axis 6, the
		// same inputs bound below to ActiveSkill2 and ActiveSkill4.
		InputControl.setKey("SkillItemSelectNext",
			MouseAxis.WheelDown,
			KeyCode.None,
			new JoystickInput(JoystickAxis.Axis6Positive, Joystick.AllJoysticks));
		InputControl.setKey("SkillItemSelectPrev",
			MouseAxis.WheelUp,
			KeyCode.None,
			new JoystickInput(JoystickAxis.Axis6Negative, Joystick.AllJoysticks));
		InputControl.setKey("Interact",KeyCode.E,KeyCode.None,new JoystickInput(JoystickButton.Button4,Joystick.AllJoysticks));

		// Pause has only keyboard keys and no joystick input.
		InputControl.setKey("Pause", KeyCode.P, KeyCode.None);
		// MainMenu and CloseAllArena both include Escape. In the arena, the ArenaState range
		// checks in ProcessUtilityControls and the combat handlers decide which of the two a press
		// acts on.
		InputControl.setKey("MainMenu", KeyCode.Escape, KeyCode.M, new JoystickInput(JoystickButton.Button8, Joystick.AllJoysticks));
		InputControl.setKey("CloseAllArena", KeyCode.Escape,new JoystickInput(JoystickButton.Button2, Joystick.AllJoysticks));
		InputControl.setKey("NextDialogueMsg", KeyCode.Space, new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));
		InputControl.setKey("BreakFree",KeyCode.E, new JoystickInput(JoystickButton.Button4, Joystick.AllJoysticks));
		InputControl.setKey("TutorialNext",KeyCode.Space,new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));

		// Skill selection keys
		InputControl.setKey("ActiveSkill1",KeyCode.Alpha1,new JoystickInput(JoystickAxis.Axis7Positive, Joystick.AllJoysticks));
		InputControl.setKey("ActiveSkill2",KeyCode.Alpha2,new JoystickInput(JoystickAxis.Axis6Positive, Joystick.AllJoysticks));
		InputControl.setKey("ActiveSkill3",KeyCode.Alpha3,new JoystickInput(JoystickAxis.Axis7Negative, Joystick.AllJoysticks));
		InputControl.setKey("ActiveSkill4",KeyCode.Alpha4,new JoystickInput(JoystickAxis.Axis6Negative, Joystick.AllJoysticks));

		// The keyboard confirm also fires on a left mouse click. The controller confirm also fires
		// on axis 10 positive, the same input as Shoot.
		InputControl.setKey("ConfirmActionKeyboard", KeyCode.Space, MouseButton.Left, new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));
		InputControl.setKey("ConfirmActionController", new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks), MouseButton.Left, new JoystickInput(JoystickAxis.Axis10Positive, Joystick.AllJoysticks));

		InputControl.setKey("OpenActionMenu",KeyCode.E,KeyCode.None, new JoystickInput(JoystickButton.Button4, Joystick.AllJoysticks));
		InputControl.setKey("EndTurn", KeyCode.F, KeyCode.None, new JoystickInput(JoystickButton.Button3, Joystick.AllJoysticks));

		// ShowHealth is held rather than pressed: Tab or axis 3 positive. The combat handlers send
		// a start event on press and an end event once it is no longer held.
		InputControl.setKey("ShowHealth", KeyCode.Tab, new JoystickInput(JoystickAxis.Axis3Positive, Joystick.AllJoysticks));

		InputControl.setKey("CloseGUIWindow", KeyCode.Escape,KeyCode.None,new JoystickInput(JoystickButton.Button2, Joystick.AllJoysticks));

		// Gun Shop
		InputControl.setKey("NextGun", KeyCode.D, new JoystickInput(JoystickAxis.Axis1Positive, Joystick.AllJoysticks));
		InputControl.setKey("PrevGun", KeyCode.A, new JoystickInput(JoystickAxis.Axis1Negative, Joystick.AllJoysticks));
		// GunAxis runs from PrevGun to NextGun. GunshopControls reads its magnitude as a gate on
		// the NextGun and PrevGun presses.
		InputControl.setAxis("GunAxis", "PrevGun", "NextGun");
		InputControl.setKey("ConfirmGun", KeyCode.Space, new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));

		// Bounty screen
		InputControl.setKey("ConfirmBounty", KeyCode.Space,KeyCode.Return, new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));
		InputControl.setKey("CloseBountyBoard", KeyCode.Escape, new JoystickInput(JoystickButton.Button2, Joystick.AllJoysticks));

		// Character Screen
		InputControl.setKey("CharacterScreen", KeyCode.F2, new JoystickInput(JoystickButton.Button7, Joystick.AllJoysticks));
		InputControl.setKey("CharacterScreenBack", KeyCode.Escape, new JoystickInput(JoystickButton.Button2, Joystick.AllJoysticks));
		InputControl.setKey("CharacterScreenConfirm", KeyCode.Space, new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));
		// CharacterScreenSelect reuses the Left and Right movement keys, so it follows any
		// rebinding of them.
		InputControl.setAxis("CharacterScreenSelect", "Left", "Right");

		// Memento Screen
		InputControl.setKey("GoldenGunSwitch", KeyCode.F, new JoystickInput(JoystickButton.Button3, Joystick.AllJoysticks));

		// Menus
		InputControl.setKey("MenuConfirm", KeyCode.Space, KeyCode.Return,new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks));

        // Debug Keys!
        InputControl.setKey("KillArenaEnemies",KeyCode.F3);
		// Of these debug names, this class polls only KillArenaEnemies and GiveBlood, and only
		// while Application.isEditor is true.
		InputControl.setKey("DebugLoadNextLevel",KeyCode.F4);
		InputControl.setKey("DebugLoad",KeyCode.F5);
		InputControl.setKey("DebugDriftwood",KeyCode.F6);
		InputControl.setKey("GiveBlood",KeyCode.F7);
		InputControl.setKey("GiveStar",KeyCode.F8);
		InputControl.setKey("GiveLife",KeyCode.F9);
		InputControl.setKey("GiveDynamite",KeyCode.F10);

		// Clear progress button
		InputControl.setKey("DeleteProfile",KeyCode.Q,new JoystickInput(JoystickButton.Button3, Joystick.AllJoysticks));
	}

	/// <summary>
	/// Registers the max os x keys.
	/// </summary>
	public void RegisterMaxOsXKeys()
	{
		// Aiming
		InputControl.setKey("AimLeft", KeyCode.None, KeyCode.None, new JoystickInput(JoystickAxis.Axis3Negative, Joystick.AllJoysticks));
		// The macOS layout reads aiming from axes 3 and 4 instead of 4 and 5, and reads DrawWeapon
		// and Shoot from axes 5 and 6. Its buttons use numbers from 8 to 20, and it covers fewer
		// names than RegisterWindowsKeys.
		InputControl.setKey("AimRight", KeyCode.None, KeyCode.None, new JoystickInput(JoystickAxis.Axis3Positive, Joystick.AllJoysticks));
		InputControl.setKey("AimDown", KeyCode.None, KeyCode.None, new JoystickInput(JoystickAxis.Axis4Negative, Joystick.AllJoysticks));
		InputControl.setKey("AimUp", KeyCode.None, KeyCode.None, new JoystickInput(JoystickAxis.Axis4Positive, Joystick.AllJoysticks));
		InputControl.setAxis("AimHorizontal", "AimLeft", "AimRight");
		InputControl.setAxis("AimVertical", "AimUp", "AimDown");

		// Movement buttons
		InputControl.setKey("Left", KeyCode.A, KeyCode.LeftArrow, new JoystickInput(JoystickAxis.Axis1Negative, Joystick.AllJoysticks));
		InputControl.setKey("Right", KeyCode.D, KeyCode.RightArrow, new JoystickInput(JoystickAxis.Axis1Positive, Joystick.AllJoysticks));
		InputControl.setKey("Up", KeyCode.W, KeyCode.UpArrow, new JoystickInput(JoystickAxis.Axis2Negative, Joystick.AllJoysticks));
		InputControl.setKey("Down", KeyCode.S, KeyCode.DownArrow, new JoystickInput(JoystickAxis.Axis2Positive, Joystick.AllJoysticks));
		InputControl.setAxis("Horizontal", "Left", "Right");
		InputControl.setAxis("Vertical", "Down", "Up");
		InputControl.setKey("Sprint", KeyCode.LeftShift, KeyCode.RightShift, new JoystickInput(JoystickButton.Button19, Joystick.AllJoysticks));
		InputControl.setKey("Jump/Continue", KeyCode.Space, KeyCode.None, new JoystickInput(JoystickButton.Button17, Joystick.AllJoysticks));
		InputControl.setKey("Glide", KeyCode.LeftAlt, new JoystickInput(JoystickButton.Button18, Joystick.AllJoysticks));

		InputControl.setKey("DrawWeapon", MouseButton.Right, KeyCode.None, new JoystickInput(JoystickAxis.Axis5Positive, Joystick.AllJoysticks));
		InputControl.setKey("Shoot", MouseButton.Left, KeyCode.None, new JoystickInput(JoystickAxis.Axis6Positive, Joystick.AllJoysticks));
		InputControl.setKey("Reload", KeyCode.R, KeyCode.None, new JoystickInput(JoystickButton.Button15, Joystick.AllJoysticks));
		InputControl.setKey("HealthPotion", KeyCode.F, new JoystickInput(JoystickButton.Button18, Joystick.AllJoysticks));
		InputControl.setKey("DynamiteUse", KeyCode.Q, KeyCode.None, new JoystickInput(JoystickButton.Button14, Joystick.AllJoysticks));
		// Here CharacterScreen uses C and Alpha0 plus button 11, instead of F2 and button 7.
		InputControl.setKey("CharacterScreen", KeyCode.C, KeyCode.Alpha0, new JoystickInput(JoystickButton.Button11, Joystick.AllJoysticks));
		InputControl.setKey("SkillItemSelectNext", MouseAxis.WheelDown, KeyCode.None, new JoystickInput(JoystickButton.Button9, Joystick.AllJoysticks));
		InputControl.setKey("SkillItemSelectPrev", MouseAxis.WheelUp, KeyCode.None, new JoystickInput(JoystickButton.Button8, Joystick.AllJoysticks));

		InputControl.setKey("Interact", KeyCode.E, KeyCode.None, new JoystickInput(JoystickButton.Button20, Joystick.AllJoysticks));
		// In this layout joystick button 18 is shared by Glide, HealthPotion, Bloodsucking/Back
		// and CloseGUIWindow.
		InputControl.setKey("Bloodsucking/Back", KeyCode.F, KeyCode.Backspace, new JoystickInput(JoystickButton.Button18, Joystick.AllJoysticks));

		InputControl.setKey("Pause", KeyCode.P, KeyCode.None);
		InputControl.setKey("MainMenu", KeyCode.Escape, KeyCode.None, new JoystickInput(JoystickButton.Button10, Joystick.AllJoysticks));
		InputControl.setKey("CloseAllArena", KeyCode.Escape,KeyCode.None, new JoystickInput(JoystickButton.Button10, Joystick.AllJoysticks));
		InputControl.setKey("CloseGUIWindow", KeyCode.Escape, KeyCode.None, new JoystickInput(JoystickButton.Button18, Joystick.AllJoysticks));
	}

	/// <summary>
	/// Processes the bounty board controls.
	/// </summary>
	public void ProcessBountyBoardControls()
	{
		// The else-if means that a frame reporting both confirm and close only confirms.
		if (InputControl.GetButtonDown("ConfirmBounty"))
			this.Notify<InputBountyBoardConfirm>(new InputEventContext(this, "ConfirmBounty", 0, false), false);
		else if (InputControl.GetButtonDown("CloseBountyBoard"))
			this.Notify<InputBountyBoardCancel>(new InputEventContext(this, "ConfirmBounty", 0, false), false);
	}

	/// <summary>
	/// Registers the gun shop inputs
	/// </summary>
	public void GunshopControls()
	{
		// BlockInputs is read only here. The controller branches below set it for 0.5 s at a time
		// through BlockTempInput.
		if (BlockInputs)
			return;

		// The connection is queried directly here instead of using the field cached earlier in the
		// same Update.
		bool isControllerConnected = IsControllerConnected();
		float axis = InputControl.GetAxis("GunAxis");
		// GUIInputBlock is reused here as an axis threshold rather than a time. A GunAxis of 0.15
		// fails the check even if NextGun reports a press, while a value of 0.8 passes it.
		float axisabs = Mathf.Abs(axis);

		if (InputControl.GetButtonDown("NextGun") && axisabs > GUIInputBlock)
		{
			// The signed GunAxis value travels with the event, so listeners can read both the
			// direction and the strength.
			this.Notify<InputNextGunEvent>(new InputEventContext(this, "NextGun", axis, false), false);

			// With a controller, each gun-shop action blocks all gun-shop input for 0.5 s. Holding
			// the stick therefore cycles at most about two guns per second. Keyboard presses are
			// not throttled.
			if (isControllerConnected)
				StartCoroutine(BlockTempInput(0.5f));
		}

		if (InputControl.GetButtonDown("PrevGun") && axisabs > GUIInputBlock)
		{
			this.Notify<InputPrevGunEvent>(new InputEventContext(this, "PrevGun", axis, false), false);

			if (isControllerConnected)
				StartCoroutine(BlockTempInput(0.5f));
		}

		if (InputControl.GetButtonDown("ConfirmGun"))
		{
			this.Notify<InputConfirmGunEvent>(new InputEventContext(this, "ConfirmGun", 0, false), false);

			if (isControllerConnected)
				StartCoroutine(BlockTempInput(0.5f));
		}

		// Only process back on controller
		if (isControllerConnected)
		{
			// Back is read only with a controller. The keyboard leaves the shop through the
			// MainMenu binding, which ProcessUtilityControls turns into the same
			// InputGunStoreExitEvent in GunShop mode.
			if (InputControl.GetButtonDown("Bloodsucking/Back"))
			{
				this.Notify<InputGunStoreExitEvent>(new InputEventContext(this, "Bloodsucking/Back", 0, false), false);

				if (isControllerConnected)
					StartCoroutine(BlockTempInput(InputManager.GUIInputBlock));
			}
		}
	}

	/// <summary>
	/// Mementoes the controls.
	/// </summary>	
	public void MementoControls()
	{
		if (InputControl.GetButtonDown("MenuConfirm"))
		{
			this.Notify<InputMementoConfirmEvent>(new InputEventContext(this, "ConfirmMenu", 0, false), false);
		}

		// Up sends +1 and Down -1 on the vertical event, and Left sends -1 and Right +1 on the
		// horizontal one. These are the same signs that ProcessMenuInputs uses.
		if (InputControl.GetButtonDown("Up"))
		{
			this.Notify<InputMementoScreenVertical>(new InputEventContext(this, "PrevMenuItem", 1, true), false);
		}

		if (InputControl.GetButtonDown("Down"))
		{
			this.Notify<InputMementoScreenVertical>(new InputEventContext(this, "NextMenuItem", -1, true), false);
		}

		if (InputControl.GetButtonDown("Left"))
		{
			this.Notify<InputMementoScreenHorizontal>(new InputEventContext(this, "PrevMenuItem", -1, true), false);
		}

		if (InputControl.GetButtonDown("Right"))
		{
			this.Notify<InputMementoScreenHorizontal>(new InputEventContext(this, "NextMenuItem", 1, true), false);
		}

		if (InputControl.GetButtonDown("Bloodsucking/Back"))
		{
			this.Notify<InputMementoScreenBackEvent>(new InputEventContext(this, "Bloodsucking/Back", 0, false), false);
		}

		if (InputControl.GetButtonDown("GoldenGunSwitch"))
		{
			this.Notify<LegendaryGunSwitchEvent>(new InputEventContext(this, "GoldenGunSwitch", 0, false), false);
		}
	}

	/// <summary>
	/// Processes the dead or alive controller specific controls.
	/// </summary>	
	public void DeadOrAliveControls()
	{
		// Confirm uses ConfirmActionKeyboard in both device modes, so Space, a left click and
		// joystick Button1 all confirm here.
		if(InputControl.GetButtonDown("ConfirmActionKeyboard"))
		{
			this.Notify<InputConfirmMenuEvent>(new InputEventContext(this,"ConfirmMenu", 0, false), false);
		}

		if(ControllerConnected)
		{
			// Controller based calculations
			// Calculate and normalize a vector with controller input
			Vector2 inputVector = Vector2.zero;
			inputVector.x = InputControl.GetAxis("Horizontal");
			inputVector.y = InputControl.GetAxis("Vertical");
			// Normalizing drops the stick's strength so that only its direction reaches the radial
			// menu. A zero input stays the zero vector.
			Vector2 normalizedInput = inputVector.normalized;

			// Calculates the angle between input vector and right
			float angleIn = Vector2.Angle(normalizedInput,Vector2.right) * Mathf.Deg2Rad;

			// Rotates vector to point right/down/up
			normalizedInput.x = Mathf.Cos(angleIn) * Mathf.Abs(normalizedInput.x);
			// Worked example: a unit diagonal (0.707, 0.707) has an angle of 45°, which gives x =
			// 0.707·0.707 = 0.5 and y = 0.707·0.707 = 0.5. Pure right (1, 0) stays (1, 0), and
			// pure left (-1, 0) has an angle of 180°, which gives cos = -1 and so (-1, 0).
			// Diagonals shrink to a length of about 0.71 while the four axis directions keep
			// length 1.
			normalizedInput.y = Mathf.Sin(angleIn) * normalizedInput.y;

			// After the reshaping, any non-zero direction has a magnitude of at least about 0.71.
			// This test therefore only holds back a centred stick, which yields (0, 0).
			if (normalizedInput.magnitude > 0.35f)
				this.Notify<DOARadialEvent>(new RadialMenuPositionEventContext(this, normalizedInput), false);

		}
		else
		{
			// Mouse based calculations
			Vector2 screenCenter = new Vector2(Screen.width/2f, Screen.height/2f);
			Vector2 mousePos = new Vector2();

			// The mouse branch sends a direction every frame with no threshold. A cursor exactly
			// at the screen centre gives the zero vector, because normalizing zero leaves it zero.
			mousePos = Input.mousePosition;
			Vector2 relativePos = new Vector2(mousePos.x-screenCenter.x,mousePos.y-screenCenter.y);
			relativePos = relativePos.normalized;

			this.Notify<DOARadialEvent>(new RadialMenuPositionEventContext(this, relativePos), false);
			
		}
	}

	/// <summary>
	/// Processes the pre level controls.
	/// </summary>
	public void PreLevelControls()
	{
		// Absolute axis values let one threshold serve both directions of each axis.
		float axisx = Mathf.Abs(InputControl.GetAxis("Horizontal"));
		float axisy = Mathf.Abs(InputControl.GetAxis("Vertical"));

		// In this mode Up sends -1 and Down +1, the reverse of ProcessMenuInputs and
		// MementoControls, so vertical listeners here read the opposite sign.
		if (InputControl.GetButtonDown("Up"))
		{
			// A keyboard press always passes. With a controller, the matching axis must also
			// exceed GUIInputBlock: a stick reading 0.1 that registers as Up does nothing, while
			// one reading 0.6 sends the event.
			if (!ControllerConnected || axisy > GUIInputBlock)
				this.Notify<InputVerticalMenuEvent>(new InputEventContext(this, "PrevMenuItem", -1, false), false);
		}

		if (InputControl.GetButtonDown("Down"))
		{
			if (!ControllerConnected || axisy > GUIInputBlock)
				this.Notify<InputVerticalMenuEvent>(new InputEventContext(this, "NextMenuItem", 1, false), false);
		}

		if (InputControl.GetButtonDown("Left"))
		{
			if (!ControllerConnected || axisx > GUIInputBlock)
				this.Notify<InputHorizontalMenuEvent>(new InputEventContext(this, "PrevMenuItem", -1, false), false);
		}

		if (InputControl.GetButtonDown("Right"))
		{
			if (!ControllerConnected || axisx > GUIInputBlock)
				this.Notify<InputHorizontalMenuEvent>(new InputEventContext(this, "NextMenuItem", 1, false), false);
		}

		if (InputControl.GetButtonDown("MenuConfirm"))
		{
			// Confirm here raises CharacterScreenConfirmEvent rather than the
			// InputConfirmMenuEvent used by the other menus.
			this.Notify<CharacterScreenConfirmEvent>(new InputEventContext(this, "ConfirmMenu", 0, false), false);
		}

		if (InputControl.GetButtonDown("Bloodsucking/Back"))
		{
			this.Notify<InputBloodsuckingOrBackEvent>(new InputEventContext(this, "Bloodsucking/Back", 0, false), false);
		}
	}

	/// <summary>
	/// Processes the summary screen controls.
	/// </summary>
	public void SummaryScreenControls()
	{
		if (InputControl.GetButtonDown("Left"))
		{
			// These menu events are built with KeyDown set to true, unlike the matching pre-level
			// events.
			this.Notify<InputHorizontalMenuEvent>(new InputEventContext(this, "PrevMenuItem", -1, false) { KeyDown = true }, false);
		}

		if (InputControl.GetButtonDown("Right"))
		{
			this.Notify<InputHorizontalMenuEvent>(new InputEventContext(this, "NextMenuItem", 1, false) { KeyDown = true }, false);
		}

		if (InputControl.GetButtonDown("MenuConfirm"))
		{
			this.Notify<InputConfirmMenuEvent>(new InputEventContext(this, "ConfirmMenu", 0, false), false);
		}
	}

	/// <summary>
	/// Processes the pause menu controls.
	/// </summary>
	public void PauseMenuControls()
	{
		// The pause menu reads only Up, Down and confirm. Leaving it goes through the MainMenu
		// binding in ProcessUtilityControls, which sends InputResumeGameEvent in PauseMenu mode.
		if (InputControl.GetButtonDown("Up"))
		{
			this.Notify<InputVerticalMenuEvent>(new InputEventContext(this, "PrevMenuItem", -1, false) { KeyDown = true }, false);
		}

		if (InputControl.GetButtonDown("Down"))
		{
			this.Notify<InputVerticalMenuEvent>(new InputEventContext(this, "NextMenuItem", 1, false) { KeyDown = true }, false);
		}

		if (InputControl.GetButtonDown("MenuConfirm"))
		{
			this.Notify<InputConfirmMenuEvent>(new InputEventContext(this, "ConfirmMenu", 0, false), false);
		}
	}

	/// <summary>
	/// Checks skill button presses and notifies if one of them were pressed.
	/// </summary>	
	public void CheckSkillButtons()
	{
		// i runs from 1 to 4 to match the ActiveSkill names, and BlockSkillButtons is indexed at i
		// - 1, which covers slots 0 to 3 of the 4-element array.
		for (int i = 1; i <= 4; i++)
		{
			string key = "ActiveSkill" + i;
			// GetButton reports the button as held on every frame, and the block flag turns that
			// into one event per hold. When held for frames 1 to 5, frame 1 notifies and sets the
			// flag, frames 2 to 5 are skipped, and the first frame the button is released clears
			// the flag.
			if (InputControl.GetButton(key))
			{
				if (!BlockSkillButtons[i - 1])
				{
					// Issue an event
					this.Notify<InputSkillEvent>(new InputSkillEventContext(this, i), false);
					BlockSkillButtons[i - 1] = true;
				}
			}
			else
			{
				// Clearing the flag on every frame the button is up lets the next press fire
				// again.
				BlockSkillButtons[i - 1] = false;
			}
		}
	}

	/// <summary>
	/// Processes the utility controls, which is any controls that are usually universal and are similar across different modes.
	/// </summary>	
	public void ProcessUtilityControls()
	{
		// The cheat keys are read only inside the editor and never in a built player.
		if (Application.isEditor)
		{
			if (InputControl.GetButtonDown("KillArenaEnemies"))
			{
				this.Notify<KillAllEnemiesEvent>(new EventContextBase(this), false);
			}
		}

		// Dialogue advance lives here because Update's switch has no Dialogue case. Since this
		// method runs before the early return, it also works during a cinematic.
		if (ViewMode == GUIControl.GameViewMode.Dialogue)
		{
			if (InputControl.GetButtonDown("NextDialogueMsg"))
				this.Notify<InputNextDialogueMsgEvent>(new InputEventContext(this, "NextDialogueMsg", 0, false), false);
		}

		if (Application.isEditor)
		{
			if (InputControl.GetButtonDown("GiveBlood"))
			{
				// Each GiveBlood press in the editor sends a change of 3 blood.
				this.Notify<BloodRecievedEvent>(new BloodChangeEventContext(this, 3), false);
			}
		}

		// The character screen can be opened only from free roaming, regardless of which device
		// pressed the key.
		if (InputControl.GetButtonDown("CharacterScreen") && ViewMode == GUIControl.GameViewMode.InGameFree)
		{
			this.Notify<OnCharacterScreenEnableEvent>(new InputEventContext(this, "CharacterScreen", 0, false), false);
		}

		// Main menu
		if (InputControl.GetButtonDown("MainMenu"))
		{
			// One MainMenu press means something different per mode: pause, resume, close a
			// window, leave the shop, or nothing at all.
			switch (ViewMode)
			{
				case GUIControl.GameViewMode.BattleArena:
					// The comparison relies on the order of BattleArenaGUIState values. States up
					// to VictoryBoxOpen pause, while the combat handlers send CloseAllArena only
					// above VictoryBoxOpen and below PlayerSelectBountyBoard, so one Escape press
					// does not do both.
					if (BattleArenaInputController.Instance.ArenaState <= BattleArenaInputController.BattleArenaGUIState.VictoryBoxOpen)
						this.Notify<InputPauseMenuEvent>(new EventContextBase(this), false);
					break;
				case GUIControl.GameViewMode.InGameFree:
					// Free roaming sends an InputEventContext while the arena sends a plain
					// EventContextBase for the same event type. Listeners must therefore accept
					// both.
					this.Notify<InputPauseMenuEvent>(new InputEventContext(this, "PauseMenu", 0, false), false);
					break;
				case GUIControl.GameViewMode.BountyBoard:
					// The bounty board ignores MainMenu; it is closed through CloseBountyBoard in
					// ProcessBountyBoardControls instead.
					break;
				case GUIControl.GameViewMode.PauseMenu:
					// Because this is the same binding that opens the pause menu from free
					// roaming, the key toggles pausing.
					this.Notify<InputResumeGameEvent>(new InputEventContext(this, "UnpauseGame", 0, false), false);
					break;
				case GUIControl.GameViewMode.MainMenu:
					// Closing from the main menu needs a current level to return to. A controller
					// can close at any GUI stage, but mouse and keyboard can only close at stage
					// 0.
					if (GameControl.Instance.InfoAboutCurrentLevel != null)
						if (CurrentIsControllerConnected || Stage == 0)
							this.Notify<InputCloseGUIWindowEvent>(new InputEventContext(this, "MainMenu", 0, false), false);
					break;
				case GUIControl.GameViewMode.GunShop:
					// In GunShop mode this is the keyboard's way out, matching the controller-only
					// Back check in GunshopControls.
					this.Notify<InputGunStoreExitEvent>(new InputEventContext(this, "MainMenu", 0, false), false);
					break;
			}
		}
	}

	/// <summary>
	/// Handles all input while in the main menu
	/// </summary>
	public void ProcessMenuInputs()
	{
		// Handle the movement controls
		if (InputControl.GetButtonDown("MenuConfirm"))
		{
			this.Notify<InputConfirmMenuEvent>(new InputEventContext(this, "ConfirmMenu", 0, false), false);
		}

		if (InputControl.GetButtonDown("Up"))
		{
			// Up sends +1 and Down -1, the same signs as MementoControls and the reverse of
			// PreLevelControls and PauseMenuControls.
			this.Notify<InputVerticalMenuEvent>(new InputEventContext(this, "PrevMenuItem", 1, true), false);
		}

		if (InputControl.GetButtonDown("Down"))
		{
			this.Notify<InputVerticalMenuEvent>(new InputEventContext(this, "NextMenuItem", -1, true), false);
		}

		if (InputControl.GetButtonDown("Left"))
		{
			this.Notify<InputHorizontalMenuEvent>(new InputEventContext(this, "PrevMenuItem", -1, true), false);
		}

		if (InputControl.GetButtonDown("Right"))
		{
			this.Notify<InputHorizontalMenuEvent>(new InputEventContext(this, "NextMenuItem", 1, true), false);
		}

		if (InputControl.GetButtonDown("Bloodsucking/Back"))
		{
			this.Notify<InputBloodsuckingOrBackEvent>(new InputEventContext(this, "Bloodsucking/Back", 0, false), false);
		}

		// Deleting the profile is reachable only from the main menu, through Q or joystick
		// Button3.
		if(InputControl.GetButtonDown("DeleteProfile"))
		{
			this.Notify<InputDeleteProfileEvent>(new EventContextBase(this), false);
		}
	}

	/// <summary>
	/// Processes inputs during a cutscene.
	/// </summary>	
	void processCutsceneInputs()
	{
		// A cutscene listens to only one input, which skips it.
		if(InputControl.GetButtonDown("Bloodsucking/Back"))
			this.Notify<InputCutsceneSkipEvent>(new InputEventContext(this,"Bloodsucking/Back",0,false), false);
	}

	/// <summary>
	/// Processes the inputs for when the user is controlling the Player.
	/// </summary>
	public void ProcessRealTimeControllerControls()
	{
		// Aiming runs first, so any draw or holster events reach listeners before this frame's
		// movement and action events.
		ProcessControllerAiming();

		// Whether the movement buttons were pressed (false if value of movement was 0)
		bool keyDownX = InputControl.GetButton("Left") || InputControl.GetButton("Right");
		// The KeyDown flags tell listeners whether a direction is held at all, apart from the axis
		// value. Movement and aiming events pass true as the last Notify argument, while one-shot
		// events pass false.
		bool keyDownY = InputControl.GetButton("Up") || InputControl.GetButton("Down");

		// Notify Horizontal movement axis event
		this.Notify<InputHorizontalEvent>(
			new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Horizontal"))
				{ KeyDown = keyDownX }, true);

		this.Notify<InputVerticalEvent>(
			new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Vertical"))
				{ KeyDown = keyDownY }, true);

		if (InputControl.GetButtonDown("Jump/Continue"))
		{
			float axisY = InputControl.GetAxis("Vertical");
			// A jump with the vertical axis below -0.5 becomes a drop-through event instead. For
			// example, a Vertical of -0.8 with a jump press sends InputDownAndJumpTogetherEvent,
			// and -0.3 sends a normal jump.
			if (axisY < -0.5f)
			{
				this.Notify<InputDownAndJumpTogetherEvent>(new InputEventContext(this, "DownAndJumpTogether", 0, false), false);
			}
			else
			{
				this.Notify<InputJumpOrContinueEvent>(new InputEventContext(this, "Jump/Continue", 0, false), false);
			}
		}

		// Only the controller path reads LedgePullUp; the keyboard path has no such check.
		if (InputControl.GetButtonDown("LedgePullUp"))
		{
			this.Notify<InputLedgePullUpEvent>(new InputEventContext(this, "LedgePullUp", 0, false), false);
		}

		// A jump-stop event is sent on release, so listeners can end a jump early by watching for
		// it.
		if (InputControl.GetButtonUp("Jump/Continue"))
		{
			this.Notify<InputJumpStopEvent>(new InputEventContext(this, "Jump/Continue", 0, false), false);
		}

		if (InputControl.GetButtonDown("HealthPotion"))
		{
			// The potion is a hold: true on press and false on release, using the same event type
			// for both.
			this.Notify<InputHealthPotionEvent>(new InputHoldButtonEventContext(this, "HealthPotion", true), false);
		}

		if (InputControl.GetButtonUp("HealthPotion"))
		{
			this.Notify<InputHealthPotionEvent>(new InputHoldButtonEventContext(this, "HealthPotion", false), false);
		}

		if (InputControl.GetButtonDown("BreakFree"))
		{
			this.Notify<InputBreakFreeEvent>(new InputEventContext(this, "BreakFree", 0, false), false);
		}

		if (InputControl.GetButtonDown("Sprint"))
		{
			this.Notify<InputSprintStartEvent>(new InputEventContext(this, "Sprint", 0, false), false);
		}

		if (InputControl.GetButtonUp("Sprint"))
		{
			this.Notify<InputSprintStopEvent>(new InputEventContext(this, "Sprint", 0, false), false);
		}

		// Only process shoot when axis is not done
		if (InputControl.GetButtonDown("Shoot"))
		{
			// The flag is cleared on any frame where GetButtonDown is false. It therefore only
			// suppresses a press reported on two frames in a row: frame 1 fires and clears
			// permission, frame 2 (still down) is skipped, and frame 3 restores permission.
			if (shootingAxisAllowed)
			{
			    this.Notify<InputShootStartEvent>(new InputEventContext(this, "Shoot", 0, false), false);
				shootingAxisAllowed = false;
			}
		}
		else
		{
			if (!shootingAxisAllowed)
				shootingAxisAllowed = true;
		}

		if (InputControl.GetButtonDown("Reload"))
		{
			this.Notify<InputReloadEvent>(new InputEventContext(this, "Reload", 0, false), false);
		}

		if (InputControl.GetButtonDown("Interact"))
		{
			this.Notify<InputInteractEvent>(new InputEventContext(this, "Interact", 0, false), false);
		}

		if (InputControl.GetButtonUp("Interact"))
		{
			this.Notify<InputInteractUpEvent>(new InputEventContext(this, "Interact", 0, false), false);
		}
	}

	/// <summary>
	/// Processes the input for when the user is controlling the Player and a Keyboard/Mouse is being used.
	/// </summary>
	public void ProcessRealTimeKeyboardControls()
	{
		// Notify Mouse Position
		this.Notify<InputMousePositionEvent>(
			new InputMousePositionEventContext(this, Input.mousePosition), false);

		// The keyboard path first sends the raw screen mouse position every frame, then aims from
		// mouse deltas. Unlike the controller path, it never reads LedgePullUp.
		ProcessMouseAiming();

		// Whether the movement buttons were pressed (false if value of movement was 0)
		bool keyDownX = InputControl.GetButton("Left") || InputControl.GetButton("Right");
		bool keyDownY = InputControl.GetButton("Up") || InputControl.GetButton("Down");

		// Notify Horizontal movement axis event
		this.Notify<InputHorizontalEvent>(
			new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Horizontal"))
				{ KeyDown = keyDownX }, true);

		// Notify Vertical movement axis event
		this.Notify<InputVerticalEvent>(
			new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Vertical"))
				{ KeyDown = keyDownY }, true);

		// Check for jump presses
		if (InputControl.GetButtonDown("Jump/Continue"))
		{
			float axisY = InputControl.GetAxis("Vertical");
			// The same -0.5 drop-through rule applies as on the controller path.
			if (axisY < -0.5f)
			{
				this.Notify<InputDownAndJumpTogetherEvent>(new InputEventContext(this, "DownAndJumpTogether", 0, false), false);
			}
			else
			{
				this.Notify<InputJumpOrContinueEvent>(new InputEventContext(this, "Jump/Continue", 0, false), false);
			}
		}

		// Jump stop events
		if (InputControl.GetButtonUp("Jump/Continue"))
		{
			this.Notify<InputJumpStopEvent>(new InputEventContext(this, "Jump/Continue", 0, false), false);
		}

		if (InputControl.GetButtonDown("HealthPotion"))
		{
			this.Notify<InputHealthPotionEvent>(new InputHoldButtonEventContext(this, "HealthPotion", true), false);
		}

		if (InputControl.GetButtonUp("HealthPotion"))
		{
			this.Notify<InputHealthPotionEvent>(new InputHoldButtonEventContext(this, "HealthPotion", false), false);
		}

		if (InputControl.GetButtonDown("Sprint"))
		{
			this.Notify<InputSprintStartEvent>(new InputEventContext(this, "Sprint", 0, false), false);
		}

		if (InputControl.GetButtonUp("Sprint"))
		{
			this.Notify<InputSprintStopEvent>(new InputEventContext(this, "Sprint", 0, false), false);
		}

		if (InputControl.GetButtonDown("Shoot"))
		{
			// This shares the shootingAxisAllowed flag with the controller path, so switching
			// device mid-press keeps the same state.
			if (shootingAxisAllowed)
			{
				this.Notify<InputShootStartEvent>(new InputEventContext(this, "Shoot", 0, false), false);
				shootingAxisAllowed = false;
			}
		}
		else
		{
			if (!shootingAxisAllowed)
				shootingAxisAllowed = true;
		}

		if (InputControl.GetButtonDown("Reload"))
		{
			this.Notify<InputReloadEvent>(new InputEventContext(this, "Reload", 0, false), false);
		}

		if (InputControl.GetButtonDown("Interact"))
		{
			this.Notify<InputInteractEvent>(new InputEventContext(this, "Interact", 0, false), false);
		}

		if (InputControl.GetButtonUp("Interact"))
		{
			this.Notify<InputInteractUpEvent>(new InputEventContext(this, "Interact", 0, false), false);
		}

		if (InputControl.GetButtonDown("BreakFree"))
		{
			this.Notify<InputBreakFreeEvent>(new InputEventContext(this, "BreakFree", 0, false), false);
		}
	}

	/// <summary>
	/// Processes the realtime input.
	/// </summary>	
	void processRealtimeInput()
	{
		// The choice uses the value cached at the start of this frame's Update.
		if (ControllerConnected)
		{
			ProcessRealTimeControllerControls();
		}
		else
		{
			ProcessRealTimeKeyboardControls();
		}

	}

	/// <summary>
	/// Processes user input for aiming using a Conroller.
	/// If input is over a certain threshold in any direction, it calculates the angle ratio of the input,
	/// and sends an event with such ratios.
	/// </summary>
	public void ProcessControllerAiming()
	{
		// With the defaults, inputs below 0.25 are zeroed, inputs from 0.25 to 0.5 are damped, and
		// inputs above 0.5 map linearly.
		float axisDeadZone = DeadZoneSize;

		Vector2 joystickPos;
		joystickPos = new Vector2();
		// The aim axes are composed in RegisterWindowsKeys from the AimLeft/AimRight and
		// AimUp/AimDown key pairs.
		joystickPos.x = InputControl.GetAxis("AimHorizontal");
		joystickPos.y = InputControl.GetAxis("AimVertical");

		float cValX = joystickPos.x;
		float cValY = joystickPos.y;

		// Notify draw weapon
		if (joystickPos.magnitude > 0.5f)
		{
			// Pushing the aim stick past half deflection counts as drawing the weapon, sent once
			// until the holster coroutine resets the flag.
			if (drawWeaponAxisAllowed)
			{
			    this.Notify<InputDrawWeaponEvent>(new InputEventContext(this, "DrawWeapon", 0, false), false);
				drawWeaponAxisAllowed = false;
			}

			// Returning the stick beyond 0.5 before the holster delay ends cancels the pending
			// holster. The weapon then stays drawn and no new draw event is sent.
			if (HolsterOnController != null)
			{
				StopCoroutine(HolsterOnController);
				HolsterOnController = null;
			}
		}
		else
		{
			// A single holster countdown starts when the stick drops to 0.5 or less after a draw.
			// After HolsterControllerDelay (0.2 s) it notifies the holster and allows drawing
			// again.
			if (!drawWeaponAxisAllowed && HolsterOnController == null)
			{
				HolsterOnController = StartCoroutine(DelayHolsterNotification());
			}
		}

		// With the defaults this is 0.25 + 0.25 = 0.5, the point where the extra damping reaches
		// zero.
		float maxInputThreshold = (QuadraticInterpolationSize + axisDeadZone);

		// Each axis is dead-zoned on its own, so a diagonal of (0.2, 0.9) still aims along y
		// alone.
		if (Mathf.Abs(cValX) < axisDeadZone)
		{
			cValX = 0;
		}
		else
		{
			// The damping term grows as the input nears the dead zone. With the defaults, x = 0.3
			// gives Clamp01(0.5 - 0.3)·1.5 = 0.3, so x becomes 0.05 / (0.75 + 0.3) ≈ 0.048.
			float quadraticEquation = Mathf.Clamp01(maxInputThreshold - Mathf.Abs(cValX)) * QuadraticInterpolationParameter;
			// At x = 0.5 or more the term is 0: 0.5 maps to 0.25 / 0.75 ≈ 0.33 and 1.0 maps to
			// 0.75 / 0.75 = 1. At exactly 0.25 the result is 0, so the curve has no jump at the
			// dead-zone edge. The sign is kept.
			cValX = (Mathf.Sign(cValX) * (Mathf.Abs(cValX) - axisDeadZone)) / (1 - axisDeadZone + quadraticEquation);
		}

		if (Mathf.Abs(cValY) < axisDeadZone)
		{
			cValY = 0;
		}
		else
		{
			float quadraticEquation = Mathf.Clamp01(maxInputThreshold - Mathf.Abs(cValY)) * QuadraticInterpolationParameter;
			cValY = (Mathf.Sign(cValY) * (Mathf.Abs(cValY) - axisDeadZone)) / (1 - axisDeadZone + quadraticEquation);
		}

		// Each frame sends the shaped values, including (0, 0) when the stick is centred.
		this.Notify<InputAimingEvent>(new InputAimingEventContext(this, CurrentIsControllerConnected, cValX, cValY), true);
	}

	/// <summary>
	/// Processes the mouse aiming.
	/// </summary>
	public void ProcessMouseAiming()
	{
		// This shares drawWeaponAxisAllowed with the controller path. The flag is cleared on any
		// frame without a fresh press, so it only blocks a second press reported on the very next
		// frame.
		if (InputControl.GetButtonDown("DrawWeapon"))
		{
			if (drawWeaponAxisAllowed)
			{
			    this.Notify<InputDrawWeaponEvent>(new InputEventContext(this, "DrawWeapon", 0, false), false);
				drawWeaponAxisAllowed = false;
			}
		}
		else
		{
			if (!drawWeaponAxisAllowed)
				drawWeaponAxisAllowed = true;
		}

		// On the mouse, holstering is immediate on release, with no delay coroutine as the
		// controller has.
		if (InputControl.GetButtonUp("DrawWeapon"))
		{
			this.Notify<InputHolsterWeaponEvent>(new InputEventContext(this, "DrawWeapon", 0, false), false);
		}

		// Stop very minor mouse movements from triggering
		float axisY = Mathf.Abs (InputControl.GetAxis ("Mouse Y")) > MouseYCutoffThreshold ?
			InputControl.GetAxis ("Mouse Y") : 0;

		// Mouse Y readings with a magnitude at or below MouseYCutoffThreshold (0.02 by default)
		// are sent as 0, while Mouse X is sent raw. The event also carries the cursor's world
		// position.
		this.Notify<InputAimingEvent>(
			new InputAimingEventContext(this, CurrentIsControllerConnected, InputControl.GetAxis("Mouse X"), axisY,
				GetWorldMousePosition()), true);
	}

	/// <summary>
	/// Processes the combat controller controls.
	/// </summary>
	public void ProcessCombatControllerControls()
	{
		// Aiming and camera panning run before the tutorial check, so they stay active during the
		// combat tutorial.
		ProcessControllerAiming();
		CheckCameraPanController();

		// Tutorial it's handled separately.
		if (TutorialState > BattleArenaInputController.BattleArenaTutorialState.Empty && TutorialState < BattleArenaInputController.BattleArenaTutorialState.TutorialEnd)
		{
			// The check relies on the order of BattleArenaTutorialState: any state strictly
			// between Empty and TutorialEnd counts as an active tutorial and replaces the normal
			// combat controls.
			ProcessCombatTutorialControllerControls();
			return;
		}

		// Combat movement events carry no KeyDown flag, unlike the free-roaming ones.
		this.Notify<InputHorizontalEvent>(
			new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Horizontal"))
				,true);

		this.Notify<InputVerticalEvent>(
			new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Vertical"))
				,true);

		// One press raises both a selection and a confirmation event, in that order, each with a
		// held value of false.
		if (InputControl.GetButtonDown("ConfirmActionController"))
		{
			this.Notify<InputSelectActionEvent>(new InputHoldButtonEventContext(this, "SelectionConfirm", false), false);
			this.Notify<InputConfirmActionEvent>(new InputHoldButtonEventContext(this, "Confirmation", false), false);
		}

		// Open up the action menu!
		if (InputControl.GetButtonDown("OpenActionMenu"))
		{
			this.Notify<InputOpenActionMenuEvent>(new EventContextBase(this), false);
		}

		// Close all popups
		if (InputControl.GetButtonDown("CloseAllArena") && BattleArenaInputController.Instance.ArenaState > BattleArenaInputController.BattleArenaGUIState.VictoryBoxOpen && BattleArenaInputController.Instance.ArenaState < BattleArenaInputController.BattleArenaGUIState.PlayerSelectBountyBoard)
		{
			// Closing all popups applies only while ArenaState lies above VictoryBoxOpen and below
			// PlayerSelectBountyBoard. At lower states the same Escape pauses through
			// ProcessUtilityControls.
			this.Notify<InputCloseAllArenaEvent>(new EventContextBase(this), false);
		}

		// Skip turn
		if (InputControl.GetButtonDown("EndTurn"))
		{
			// EndTurn is a hold: true on press and false on release.
			this.Notify<InputEndTurnEvent>(new InputHoldButtonEventContext(this, "EndTurn", true), false);
		}
		if (InputControl.GetButtonUp("EndTurn"))
		{
			this.Notify<InputEndTurnEvent>(new InputHoldButtonEventContext(this, "EndTurn", false), false);
		}

		// Show health
		if (InputControl.GetButtonDown("ShowHealth"))
		{
			this.Notify<InputShowHealthEvent>(new InputHoldButtonEventContext(this, "ShowHealth", true), false);
			// The flag records that a show-health start was sent, so that exactly one end event
			// follows once the input is no longer held.
			ShowHealthAxis = true;
		}
		else if (ShowHealthAxis && !InputControl.GetButton("ShowHealth"))
		{
			// With else-if, the release is noticed at the earliest on the frame after the press.
			ShowHealthAxis = false;
			this.Notify<InputShowHealthEvent>(new InputHoldButtonEventContext(this, "ShowHealth", false), false);
		}
	}

	/// <summary>
	/// Processes combat tutorial controller controls.
	/// </summary>
	public void ProcessCombatTutorialControllerControls()
	{		
		// Each tutorial step accepts only the input it teaches. States not listed here accept
		// nothing while the tutorial is active.
		switch (TutorialState)
		{
		case BattleArenaInputController.BattleArenaTutorialState.HUD:
		case BattleArenaInputController.BattleArenaTutorialState.AP:
			if (InputControl.GetButtonDown("TutorialNext"))
			{
				// TutorialState + 1 relies on the enum order: HUD advances to the next value and
				// AP to the one after it.
				this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, TutorialState+1), false);
			}
			break;
		case BattleArenaInputController.BattleArenaTutorialState.ActionWheel:
			if (InputControl.GetButtonDown("OpenActionMenu"))
			{
				this.Notify<InputOpenActionMenuEvent>(new EventContextBase(this), false);
				this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, TutorialState + 1), false);
			}
			break;
		case BattleArenaInputController.BattleArenaTutorialState.ActionSelect:
			// During action selection the stick moves the highlighted action, so movement is
			// passed through.
			this.Notify<InputHorizontalEvent>(
				new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Horizontal")),true);

			this.Notify<InputVerticalEvent>(
				new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Vertical")),true);

			if (InputControl.GetButtonDown("ConfirmActionController"))
			{
				this.Notify<InputSelectActionEvent>(new InputHoldButtonEventContext(this, "SelectionConfirm", false), false);
				// Confirming a selected action ends the tutorial outright instead of stepping to
				// the next state.
				this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.TutorialEnd), false);
			}
			break;
		case BattleArenaInputController.BattleArenaTutorialState.MovementAction:
			if (InputControl.GetButtonDown("TutorialNext"))
			{
				this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.TutorialEnd), false);
			}
			break;
		case BattleArenaInputController.BattleArenaTutorialState.Bloodsuck1:
			if (InputControl.GetButtonDown("OpenActionMenu"))
			{
				this.Notify<InputOpenActionMenuEvent>(new EventContextBase(this), false);
				// The bloodsuck steps run as a fixed chain from Bloodsuck1 to Bloodsuck2 to
				// Bloodsuck3 to TutorialEnd.
				this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.Bloodsuck2), false);
			}
			break;
		case BattleArenaInputController.BattleArenaTutorialState.Bloodsuck2:
			this.Notify<InputHorizontalEvent>(
				new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Horizontal")),true);

			this.Notify<InputVerticalEvent>(
				new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Vertical")),true);

			if (InputControl.GetButtonDown("TutorialNext"))
			{
				this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.Bloodsuck3), false);
			}
		break;

		case BattleArenaInputController.BattleArenaTutorialState.Bloodsuck3:
			this.Notify<InputHorizontalEvent>(
				new InputEventContext(this,string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Horizontal")),true);

			this.Notify<InputVerticalEvent>(
				new InputEventContext(this,string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Vertical")),true);

			if (InputControl.GetButtonDown("ConfirmActionController"))
			{
				this.Notify<InputSelectActionEvent>(new InputHoldButtonEventContext(this, "SelectionConfirm", false), false);
				this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.TutorialEnd), false);
			}
			break;
		}
	}

	/// <summary>
	/// Processes the combat keyboard controls.
	/// </summary>
	public void ProcessCombatKeyboardControls()
	{
		// Mouse aiming and edge panning run before the tutorial check, as on the controller path.
		ProcessMouseAiming();
		CheckCameraPanMouse();

		// Tutorial it's handled separately.
		if (TutorialState > BattleArenaInputController.BattleArenaTutorialState.Empty && TutorialState < BattleArenaInputController.BattleArenaTutorialState.TutorialEnd)
		{
			ProcessCombatTutorialKeyboardControls();
			return;
		}

		// Notify Mouse Position
		this.Notify<InputMousePositionEvent>(
			new InputMousePositionEventContext(this, Input.mousePosition), false);

		this.Notify<InputHorizontalEvent>(
			new InputEventContext(this,string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Horizontal")),true);

		this.Notify<InputVerticalEvent>(
			new InputEventContext(this, string.Empty, CurrentIsControllerConnected, InputControl.GetAxis("Vertical")),true);

		if (InputControl.GetButtonDown("ConfirmActionKeyboard"))
		{
			this.Notify<InputSelectActionEvent>(new InputHoldButtonEventContext(this, "SelectionConfirm", false), false);
			// For the confirmation, the held value comes from the live left mouse state. A Space
			// press therefore confirms with false, and a click confirms with true.
			this.Notify<InputConfirmActionEvent>(new InputHoldButtonEventContext(this, "Confirmation", InputControl.GetMouseButton(MouseButton.Left)), false);
		}

		// Open up the action menu!
		if (InputControl.GetButtonDown("OpenActionMenu"))
		{
			this.Notify<InputOpenActionMenuEvent>(new EventContextBase(this), false);
		}

		// Close all popups
		if (InputControl.GetButtonDown("CloseAllArena") && BattleArenaInputController.Instance.ArenaState > BattleArenaInputController.BattleArenaGUIState.VictoryBoxOpen && BattleArenaInputController.Instance.ArenaState < BattleArenaInputController.BattleArenaGUIState.PlayerSelectBountyBoard)
		{
			// The same ArenaState window as the controller path applies here.
			this.Notify<InputCloseAllArenaEvent>(new EventContextBase(this), false);
		}

		// Skip turn
		if (InputControl.GetButtonDown("EndTurn"))
		{
			this.Notify<InputEndTurnEvent>(new InputHoldButtonEventContext(this, "EndTurn", true), false);
		}
		if (InputControl.GetButtonUp("EndTurn"))
		{
			this.Notify<InputEndTurnEvent>(new InputHoldButtonEventContext(this, "EndTurn", false), false);
		}

		// Show health
		if (InputControl.GetButtonDown("ShowHealth"))
		{
			this.Notify<InputShowHealthEvent>(new InputHoldButtonEventContext(this, "ShowHealth", true), false);
			ShowHealthAxis = true;
		}
		// This is a separate if rather than else-if, so a press and release seen in the same frame
		// send both the start and the end events.
		if (ShowHealthAxis && !InputControl.GetButton("ShowHealth"))
		{
			this.Notify<InputShowHealthEvent>(new InputHoldButtonEventContext(this, "ShowHealth", false), false);
			ShowHealthAxis = false;
		}
	}

	/// <summary>
	/// Processes combat tutorial keyboard controls.
	/// </summary>
	public void ProcessCombatTutorialKeyboardControls()
	{
		switch (TutorialState)
		{
			case BattleArenaInputController.BattleArenaTutorialState.HUD:
			case BattleArenaInputController.BattleArenaTutorialState.AP:
				if (InputControl.GetButtonDown("TutorialNext"))
				{
					this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, TutorialState+1), false);
				}
				break;
			case BattleArenaInputController.BattleArenaTutorialState.ActionWheel:
				if (InputControl.GetButtonDown("OpenActionMenu"))
				{
					// Here the tutorial continue event is sent before the action menu event, the
					// reverse order of the controller path.
					this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, TutorialState + 1), false);
					this.Notify<InputOpenActionMenuEvent>(new EventContextBase(this), false);
				}
				break;
			case BattleArenaInputController.BattleArenaTutorialState.ActionSelect:
				// In action selection the mouse picks the action, so only the mouse position is
				// sent.
				this.Notify<InputMousePositionEvent>(new InputMousePositionEventContext(this, Input.mousePosition), false);

				if (InputControl.GetButtonDown("ConfirmActionKeyboard"))
				{
					this.Notify<InputSelectActionEvent>(new InputHoldButtonEventContext(this, "SelectionConfirm", false), false);
					this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.TutorialEnd), false);
				}
				break;
			case BattleArenaInputController.BattleArenaTutorialState.MovementAction:
				if (InputControl.GetButtonDown("TutorialNext"))
				{
					this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.TutorialEnd), false);
				}
				break;
			case BattleArenaInputController.BattleArenaTutorialState.Bloodsuck1:
				if (InputControl.GetButtonDown("OpenActionMenu"))
				{
					this.Notify<InputOpenActionMenuEvent>(new EventContextBase(this), false);
					this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.Bloodsuck2), false);
				}
				break;
			case BattleArenaInputController.BattleArenaTutorialState.Bloodsuck2:
				this.Notify<InputMousePositionEvent>(new InputMousePositionEventContext(this, Input.mousePosition), false);
				if (InputControl.GetButtonDown("TutorialNext"))
				{
					this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.Bloodsuck3), false);
				}
				break;

			case BattleArenaInputController.BattleArenaTutorialState.Bloodsuck3:
				this.Notify<InputMousePositionEvent>(new InputMousePositionEventContext(this, Input.mousePosition), false);
				if (InputControl.GetButtonDown("ConfirmActionKeyboard"))
				{
					this.Notify<InputSelectActionEvent>(new InputHoldButtonEventContext(this, "SelectionConfirm", false), false);
					this.Notify<TutorialContinueEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.TutorialEnd), false);
				}

				break;
		}
	}

	/// <summary>
	/// Processes the combat input.
	/// </summary>
	public void ProcessCombatInput()
	{
		// The device is chosen from the value cached this frame, and the skill buttons are checked
		// afterwards for both devices.
		if (ControllerConnected)
		{
			ProcessCombatControllerControls();
		}
		else
		{
			ProcessCombatKeyboardControls();
		}
		CheckSkillButtons();
	}

	/// <summary>
	/// Defines to which messages MyBehaviour listens.
	/// </summary>
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		// These subscriptions are the only writers of ViewMode, TutorialState, Stage and
		// CinematicPlaying.
		this.Subscribe<LevelLoadingCompleteEvent>(OnLevelLoading, false);
		this.Subscribe<GameViewChangeEvent>(OnGameViewModeChange, false);
		this.Subscribe<TutorialStartsEvent>(OnTutorialStart, false);
		this.Subscribe<TutorialContinueEvent>(OnTutorialContinue, false);
		this.Subscribe<ActionTutorialRequestEvent>(OnActionTutorial, false);
		this.Subscribe<GUIStageUpdateEvent>(OnUpdateGUIStage, false);
		this.Subscribe<CinematicStartsEvent>(OnCinematicStart, false);
		this.Subscribe<CinematicEndsEvent>(OnCinematicEnd, false);
	}

	/// <summary>
	/// Raises the cinematic end event.
	/// </summary>
	/// <param name="context">Context.</param>	
	void OnCinematicEnd(EventContextBase context)
	{
		// Clearing the flag lets Update resume the per-mode handlers on the next frame.
		CinematicPlaying = false;
	}

	/// <summary>
	/// Raises the cinematic start event.
	/// </summary>
	/// <param name="context">Context.</param>	
	void OnCinematicStart(EventContextBase context)
	{
		CinematicPlaying = true;
	}

	/// <summary>
	/// Raises the update GUI stage event.
	/// </summary>
	/// <param name="context">Context.</param>	
	void OnUpdateGUIStage(EventContextBase context)
	{
		// A context of any other type makes the cast null, and the next line then throws.
		GUIStageUpdateEventContext castcontext = context as GUIStageUpdateEventContext;
		Stage = castcontext.Stage;
	}

	/// <summary>
	/// Raises the action tutorial event.
	/// </summary>
	/// <param name="context">Context.</param>
	void OnActionTutorial(EventContextBase context)
	{
		TutorialEventContext castedcontext = context as TutorialEventContext;
		// Action tutorial, tutorial start and tutorial continue all just copy the carried state.
		// This includes the continue events this class sends itself, which is how TutorialState +
		// 1 takes effect.
		TutorialState = castedcontext.CurrentState;
	}

	/// <summary>
	/// Raises the tutorial continue event.
	/// </summary>
	/// <param name="context">Context.</param>	
	void OnTutorialContinue(EventContextBase context)
	{
		TutorialEventContext castedcontext = context as TutorialEventContext;
		TutorialState = castedcontext.CurrentState;
	}

	/// <summary>
	/// Raises the tutorial start event.
	/// </summary>
	/// <param name="context">Context.</param>
	void OnTutorialStart(EventContextBase context)
	{
		TutorialEventContext castedcontext = context as TutorialEventContext;
		TutorialState = castedcontext.CurrentState;
	}
	
	/// <summary>
	/// This gets called when the view mode gets change (e.g. a menu is open vs. normal gameplay).
	/// Sets viewmode to the current view mode.
	/// </summary>
	/// <param name="context">Context.</param>
	void OnGameViewModeChange(EventContextBase context)
	{
		GameViewChangeEventContext castedcontext = context as GameViewChangeEventContext;
		Debug.Log("View mode changing from " + ViewMode.ToString() + " to " + castedcontext.CurrentGameViewMode.ToString());

		// The block starts only on a real change. Each change starts its own coroutine, and the
		// first one to finish clears the flag.
		if (ViewMode != castedcontext.CurrentGameViewMode)
			StartCoroutine(GameViewBlockCoroutine());

		// The new mode is stored before the dialogue check, so the check tests the mode being
		// entered.
		ViewMode = castedcontext.CurrentGameViewMode;

		//Send stop running, stop jumping inputs to the next scene. 
		if (ViewMode == GUIControl.GameViewMode.Dialogue)
		{
			
			// When dialogue begins, zero movement and stop or holster events are sent so that
			// nothing keeps running from a key still held. Otherwise the key-up would go unseen,
			// because in Dialogue mode no handler reads those keys.
			this.Notify<InputHorizontalEvent>(
				new InputEventContext(this,string.Empty, CurrentIsControllerConnected, 0) { KeyDown = false },true);

			this.Notify<InputVerticalEvent>(
				new InputEventContext(this, string.Empty, CurrentIsControllerConnected, 0) { KeyDown = false },true);

			this.Notify<InputJumpStopEvent>(new InputEventContext(this, "Jump/Continue", 0, false), false);
			this.Notify<InputHealthPotionEvent>(new InputHoldButtonEventContext(this, "HealthPotion", false), false);

			this.Notify<InputSprintStopEvent>(new InputEventContext(this, "Sprint", 0, false), false);

			this.Notify<InputHolsterWeaponEvent>(new InputEventContext(this, "DrawWeapon", 0, false), false);

		}
	}

	/// <summary>
	/// Raises the level loading event.
	/// </summary>
	/// <param name="context">Context.</param>
	void OnLevelLoading(EventContextBase context)
	{
		// Forcing the flag makes every completed level load announce the current controller state,
		// even when it is unchanged.
		ForceNotificationOfController = true;
		CheckForControllerConnectedAndNotify();
	}

	/// <summary>
	/// Check to see if the Dpad/LeftStick is being used while aiming to pan the camera in that direction.
	/// </summary>
	void CheckCameraPanController()
	{
		Vector2 panDirection = Vector2.zero;
		float axisX = InputControl.GetAxis("Horizontal");
		float axisY = InputControl.GetAxis("Vertical");
		//Check to see if any of the axis are beyond the drift threshold.
		if(axisX < -0.5f)
		{
			// Only the part of the stick beyond half deflection pans, rescaled to 0..1. For
			// example, an axisX of -0.75 gives (-0.75 + 0.5) / 0.5 = -0.5, and -1 gives -1.
			panDirection.x = (axisX + 0.5f)/0.5f;
		}
		else if(axisX > 0.5f)
		{

			panDirection.x = (axisX - 0.5f)/0.5f;
		}
		if(axisY < -0.5f)
		{
			// The vertical axis uses the same rescaling, so an axisY of 0.9 pans at (0.9 - 0.5) /
			// 0.5 = 0.8.
			panDirection.y = ((axisY+0.5f))/0.5f;
		}
		else if(axisY > 0.5f)
		{
			panDirection.y = (axisY - 0.5f)/0.5f;
		}

		// Panning is not sent while the radial menu is open, because the same stick drives that
		// menu.
		if (BattleArenaInputController.Instance.ArenaState != BattleArenaInputController.BattleArenaGUIState.RadialMenuOpen)
			this.Notify<InputPanCameraEvent>(new InputDeltaVectorEventContext(this, panDirection), false);
	}

	/// <summary>
	/// Check to see if the user is trying to pan the camera from the mouse.
	/// If user is within 10% distance from the edges of the container,it calculates a zone direction vector to send.
	/// </summary>
	void CheckCameraPanMouse()
	{
		// Compute mouse position in terms of 0 to 1
		float xPos = Input.mousePosition.x/Screen.width;
		// The cursor is divided by the screen size, so the 10% edge bands scale with resolution.
		float yPos = Input.mousePosition.y/Screen.height;
		Vector2 panDirection = Vector2.zero;
		if(xPos < 0.1f)
		{
			// Speed grows toward the edge: xPos 0.05 gives -(1 - 0.5) = -0.5, and xPos 0 gives -1.
			// Positions from 0.1 to 0.9 leave the component at 0.
			panDirection.x = -(1.0f-(xPos/0.1f));
		}
		else if(xPos > 0.9f)
		{
			// On the right, xPos 0.95 gives (0.95 - 0.9) / 0.1 = 0.5.
			panDirection.x = ((xPos-0.9f)/0.1f);
		}
		if(yPos < 0.1f)
		{
			panDirection.y = -(1.0f-(yPos/0.1f));
		}
		else if(yPos > 0.9f)
		{
			panDirection.y = ((yPos-0.9f)/0.1f);
		}

		// As on the controller, panning is held back while the radial menu is open. In every other
		// state a zero vector is still sent.
		if (BattleArenaInputController.Instance.ArenaState != BattleArenaInputController.BattleArenaGUIState.RadialMenuOpen)
			this.Notify<InputPanCameraEvent>(new InputDeltaVectorEventContext(this, panDirection), false);
	}

	/// <summary>
	/// Registers the buttons on an xbox360 controller.
	/// </summary>
	void RegisterAllButtons()
	{
		// Each joystick button is bound under its own number as a string, the names
		// DebugJoystickButtons polls.
		InputControl.setKey("1", new JoystickInput(JoystickButton.Button1, Joystick.AllJoysticks),null,null);
		InputControl.setKey("2", new JoystickInput(JoystickButton.Button2, Joystick.AllJoysticks),null,null);
		InputControl.setKey("3", new JoystickInput(JoystickButton.Button3, Joystick.AllJoysticks),null,null);
		InputControl.setKey("4", new JoystickInput(JoystickButton.Button4, Joystick.AllJoysticks),null,null);
		InputControl.setKey("5", new JoystickInput(JoystickButton.Button5, Joystick.AllJoysticks),null,null);
		InputControl.setKey("6", new JoystickInput(JoystickButton.Button6, Joystick.AllJoysticks),null,null);
		InputControl.setKey("7", new JoystickInput(JoystickButton.Button7, Joystick.AllJoysticks),null,null);
		InputControl.setKey("8", new JoystickInput(JoystickButton.Button8, Joystick.AllJoysticks),null,null);
		InputControl.setKey("9", new JoystickInput(JoystickButton.Button9, Joystick.AllJoysticks),null,null);
		InputControl.setKey("10", new JoystickInput(JoystickButton.Button10, Joystick.AllJoysticks),null,null);
		InputControl.setKey("11", new JoystickInput(JoystickButton.Button11, Joystick.AllJoysticks),null,null);
		InputControl.setKey("12", new JoystickInput(JoystickButton.Button12, Joystick.AllJoysticks),null,null);
		InputControl.setKey("13", new JoystickInput(JoystickButton.Button13, Joystick.AllJoysticks),null,null);
		InputControl.setKey("14", new JoystickInput(JoystickButton.Button14, Joystick.AllJoysticks),null,null);
		InputControl.setKey("15", new JoystickInput(JoystickButton.Button15, Joystick.AllJoysticks),null,null);
		InputControl.setKey("16", new JoystickInput(JoystickButton.Button16, Joystick.AllJoysticks),null,null);
		InputControl.setKey("17", new JoystickInput(JoystickButton.Button17, Joystick.AllJoysticks),null,null);
		InputControl.setKey("18", new JoystickInput(JoystickButton.Button18, Joystick.AllJoysticks),null,null);
		InputControl.setKey("19", new JoystickInput(JoystickButton.Button19, Joystick.AllJoysticks),null,null);
		InputControl.setKey("20", new JoystickInput(JoystickButton.Button20, Joystick.AllJoysticks),null,null);
	}

	/// <summary>
	/// Registers the axis on an xbox360 controller.
	/// </summary>
	void RegisterAllAxes()
	{
		// The positive half of axes 1 to 7 is bound under the names "0" to "6". DebugJoystickAxes
		// polls these and logs the index plus one.
		InputControl.setKey("0", new JoystickInput(JoystickAxis.Axis1Positive, Joystick.AllJoysticks),null,null);
		InputControl.setKey("1", new JoystickInput(JoystickAxis.Axis2Positive, Joystick.AllJoysticks),null,null);
		InputControl.setKey("2", new JoystickInput(JoystickAxis.Axis3Positive, Joystick.AllJoysticks),null,null);
		InputControl.setKey("3", new JoystickInput(JoystickAxis.Axis4Positive, Joystick.AllJoysticks),null,null);
		InputControl.setKey("4", new JoystickInput(JoystickAxis.Axis5Positive, Joystick.AllJoysticks),null,null);
		InputControl.setKey("5", new JoystickInput(JoystickAxis.Axis6Positive, Joystick.AllJoysticks),null,null);
		InputControl.setKey("6", new JoystickInput(JoystickAxis.Axis7Positive, Joystick.AllJoysticks),null,null);
	}

	/// <summary>
	/// Debug all buttons on an xbox360 controller
	/// </summary>
	void DebugJoystickButtons()
	{
		// Buttons
		for (int i = 1; i < 21; i++)
		{
			// Polling "1" to "20" requires RegisterAllButtons to have run first.
			bool buttonDown = InputControl.GetButtonDown("" + i);
			if (buttonDown)
			{
				Debug.Log("Joystick key " + i.ToString());
			}
		}
	}

	/// <summary>
	/// Debug all buttons on an xbox360 controller
	/// </summary>	
	void DebugJoystickAxes()
	{
		// Joystick
		for (int i = 0; i < 7; i++)
		{
			bool buttonDown = InputControl.GetButtonDown("" + i);
			if (buttonDown)
			{
				// The logged number is one higher than the name, so the name "0" is reported as
				// axis 1.
				Debug.Log("Joystick axis " + (i + 1).ToString());
			}
		}
	}

	/// <summary>
	/// Determines whether a controller is connected (any kind of controller)
	/// </summary>
	private bool IsControllerConnected()
	{	
		// A controller counts as connected if any reported name is non-empty. An empty array, or
		// one with only empty strings, means none.
		string[] names = InputControl.GetJoystickNames();

		if (names.Length > 0)
		{
			foreach (var controllerName in names)
			{
				if (controllerName.Length > 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Checks for controller connected and notify.
	/// </summary>
	private void CheckForControllerConnectedAndNotify()
	{
		CurrentIsControllerConnected = IsControllerConnected();
		// The event goes out only on a change from the previous frame or when forced. An unplug
		// then replug within one frame therefore sends nothing.
		if (CurrentIsControllerConnected != PreviousIsControllerConnected || ForceNotificationOfController)
		{
			this.Notify<InputControllerConnectionChangesEvent>(new InputControllerConnectionChangesContext(this, CurrentIsControllerConnected), false);
			ForceNotificationOfController = false;
		}
		// The previous value is updated every call, so the next call compares against this frame.
		PreviousIsControllerConnected = CurrentIsControllerConnected;
	}

	/// <summary>
	/// Gets the world mouse position.
	/// </summary>
	/// <returns>The world mouse position.</returns>
	Vector3 GetWorldMousePosition()
	{
		Vector3 mousepos = InputControl.mousePosition;
		// Without a main camera, the world mouse position falls back to the origin instead of
		// throwing.
		if (Camera.main == null)
			return Vector3.zero;

		return Camera.main.ScreenToWorldPoint(mousepos);
	}

	/// <summary>
	/// Blocks the game view from changing. This is done because when changing between gamemodes, a flushing of the button occurs. However, if the user is
	/// holding the button, this doesn't flush properly and can cause issues.
	/// </summary>
	/// <returns>The view block coroutine.</returns>	
	IEnumerator GameViewBlockCoroutine()
	{
		// While this is true, Update runs only the utility controls. The delay uses
		// Timeline.WaitForSeconds with GUIInputBlock, 0.2 s.
		GameViewBlock = true;
		yield return Timeline.WaitForSeconds(GUIInputBlock);
		GameViewBlock = false;
	}

	/// <summary>
	/// Blocks controls from being pressed.
	/// </summary>
	/// <returns>The temporary block coroutine.</returns>
	/// <param name="time">Time to block for.</param>	
	IEnumerator BlockTempInput(float time)
	{
		// Only GunshopControls reads this flag, so the block affects the gun shop alone.
		BlockInputs = true;
		yield return Timeline.WaitForSeconds(time);
		BlockInputs = false;
	}

	/// <summary>
	/// Delays the holster notification.
	/// </summary>
	/// <returns>The holster notification.</returns>	
	IEnumerator DelayHolsterNotification()
	{
		// This delay uses Unity's WaitForSeconds, which is scaled by Time.timeScale, while the
		// other two coroutines use Timeline.WaitForSeconds.
		yield return new WaitForSeconds(HolsterControllerDelay);
		this.Notify<InputHolsterWeaponEvent>(new InputEventContext(this, "DrawWeapon", 0, false), false);
		// Re-enabling drawing here, rather than when the stick is released, is what keeps a stick
		// that stays in the 0.5 zone from sending a second draw.
		drawWeaponAxisAllowed = true;
		// Clearing the handle lets ProcessControllerAiming start a new countdown after the next
		// draw.
		HolsterOnController = null;
	}
}
