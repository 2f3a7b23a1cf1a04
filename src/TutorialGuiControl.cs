/*
 * Shows tutorial pictures as a column of full-width images below a top margin, with at most one
 * image per TutorialType. Entering a tutorial area adds one, and so does running out of
 * primary-weapon ammo, while reload repeats remain. Leaving an area, gaining ammo or blood, and a
 * hard time-to-live each schedule a delayed removal. CurrentMaxAnchorPosition is the shared
 * cursor: adding takes space below it, and removing fades the image out, then re-stacks the
 * remaining images from the top and resets the cursor. The canvas hides while a screen is active
 * or a sprite cutscene plays, and all timing uses Timeline.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;

public class TutorialGuiControl : MyBehaviour
{
  /// <summary>
  /// A copy of this prefab is instantiated for each tutorial that is shown.
  /// </summary>
  public UnityEngine.UI.Image ImageElementPrefab;

  [Tooltip("How fast the notifications fade in and fade out")]
  public float FadingSpeed = 1.5f;

  [Tooltip("How fast the notifications move up")]
  public float MovementSpeed = 2;

  [Header("Reload tutorial")]
  [Tooltip("How many times should this tutorial be shown?")]
  public int NumberOfReloadTutorialRepeats = 1;

  [Tooltip("The time [s] after which this tutorial will be removed when Player reloads")]
  public float ReloadTutorialRemovalDelay = 2f;

  /// <summary>
  /// A value of 0 means no limit, because AddTutorial schedules a timed removal only for values
  /// above 0.
  /// </summary>
  [Tooltip("The time limit [s] after which this tutorial disappears automatically. 0 = eternity")]
  public float ReloadTutorialHardTimeToLiveLimit;

  [Header("Tutorials' position")]
  [Tooltip("Space between the top of the screen and the first notification - in % of the screen height")]
  public float MarginTop = 0.032f;

  [Tooltip("Reference height of the screen in pixels - for which the tutorial images were made")]
  public float ReferenceScreenHeight = 1080f;

  public Sprite ReloadKeyboardTutorialPicture;

  public Sprite ReloadControllerTutorialPicture;

  /// <summary>
  /// Keyed by type, so a second add of an active type is rejected.
  /// </summary>
  private Dictionary<TutorialPictureSystemHub.TutorialType, UnityEngine.UI.Image> ActiveTutorials
      = new Dictionary<TutorialPictureSystemHub.TutorialType, UnityEngine.UI.Image>();

  private bool IsControllerConnected;

  /// <summary>
  /// Decremented only when the reload tutorial is actually added.
  /// </summary>
  private int NumberOfReloadTutorialRepeatsRemaining;

  /// <summary>
  /// Normalized Y of the top edge of the next free slot, lowered with each added image.
  /// </summary>
  private float CurrentMaxAnchorPosition = 1f;

  /// <summary>
  /// The removal delays from the last area-enter context for each type, used when the matching
  /// action removes that tutorial.
  /// </summary>
  private float CoverTutorialRemovalDelay;

  private float SkillSelectTutorialRemovalDelay;

  private float BloodsuckingTutorialRemovalDelay;

  private Canvas ThisCanvas;


  public override void Start()
  {
    base.Start();

    ThisCanvas = GetComponent<Canvas>();
    // For example, 1 - 0.032 = 0.968.
    CurrentMaxAnchorPosition = 1f - MarginTop;

    NumberOfReloadTutorialRepeatsRemaining = NumberOfReloadTutorialRepeats;
  }

  protected override void SubscribeForEvents()
  {
    base.SubscribeForEvents();

    Subscribe<InputControllerConnectionChangesEvent>(OnInputControllerConnectionChange);
    Subscribe<PlayerEntersTutorialAreaEvent>(OnPlayerEntersTutorialArea);
    Subscribe<PlayerExitsTutorialAreaEvent>(OnPlayerExitsTutorialArea);
    Subscribe<PlayerPrimaryWeaponAmmoChangesEvent>(OnPlayerPrimaryWeaponAmmoChanges);
    Subscribe<BloodAmountChangesEvent>(OnBloodAmountChanges);
    Subscribe<ScreenChangesEvent>(OnScreenChange);
    Subscribe<SpriteCutsceneStartsEvent>(OnSpriteCutsceneStarts);
  }

  void OnScreenChange(EventContextBase context)
  {
    ScreenChangeEventContext _context = context as ScreenChangeEventContext;
    // Tutorials are visible only while no GUI screen is active.
    if (_context.ActiveScreen == null)
    {
      ThisCanvas.enabled = true;
    }
    else
    {
      ThisCanvas.enabled = false;
    }
  }

  private void OnInputControllerConnectionChange(EventContextBase context)
  {
    var _context = (InputControllerConnectionChangesContext)context;

    IsControllerConnected = _context.IsControllerConnected;
  }

  private void OnPlayerEntersTutorialArea(EventContextBase context)
  {
    var _context = (TutorialAreaEventContext)context;
    // The sprite is picked by controller state when the tutorial is added, and is not swapped
    // afterwards.
    AddTutorial(_context.TutorialType, IsControllerConnected ?
        _context.TutorialPictureForController : _context.TutorialPictureForKeyboard, _context.HardTimeToLiveLimit);

    // Only these three types cache a delay; other types take theirs from the exit context.
    switch (_context.TutorialType)
    {
      case TutorialPictureSystemHub.TutorialType.Cover:
        CoverTutorialRemovalDelay = _context.RemovalDelay;
        break;

      case TutorialPictureSystemHub.TutorialType.SkillSelect:
        SkillSelectTutorialRemovalDelay = _context.RemovalDelay;
        break;

      case TutorialPictureSystemHub.TutorialType.Bloodsucking:
        BloodsuckingTutorialRemovalDelay = _context.RemovalDelay;
        break;
    }
  }

  private void OnPlayerExitsTutorialArea(EventContextBase context)
  {
    var _context = (TutorialAreaEventContext)context;
    Log("Player exits tutorial area: " + _context.TutorialType);
    StartCoroutine(RemoveTutorial(_context.TutorialType, _context.RemovalDelay));
  }

  private void OnPlayerPrimaryWeaponAmmoChanges(EventContextBase context)
  {
    var _context = (WeaponAmmoChangesContext)context;
    // Empty ammo shows the reload tutorial while repeats remain, and any positive ammo change
    // schedules its removal.
    if (_context.CurrentAmmo == 0 && NumberOfReloadTutorialRepeatsRemaining > 0)
    {
      bool isTutorialAdded = AddTutorial(
          TutorialPictureSystemHub.TutorialType.Reloading,
          IsControllerConnected ? ReloadControllerTutorialPicture : ReloadKeyboardTutorialPicture
          , ReloadTutorialHardTimeToLiveLimit);
      // A rejected duplicate does not use up a repeat.
      if (isTutorialAdded) NumberOfReloadTutorialRepeatsRemaining--;
    }
    else if (_context.Change > 0)
    {
      StartCoroutine(RemoveTutorial(TutorialPictureSystemHub.TutorialType.Reloading, ReloadTutorialRemovalDelay));
    }
  }

  private void OnBloodAmountChanges(EventContextBase context)
  {
    var _context = (BloodAmountChangesContext)context;
    // Only a blood gain removes the bloodsucking tutorial.
    if (_context.BloodAmountChange > 0)
    {
      StartCoroutine(RemoveTutorial(
          TutorialPictureSystemHub.TutorialType.Bloodsucking,
          BloodsuckingTutorialRemovalDelay));
    }
  }

  [System.Obsolete]
  private void OnPlayerUsesSkill(EventContextBase context)
  {
    Log("Player uses skill");
    StartCoroutine(RemoveTutorial(TutorialPictureSystemHub.TutorialType.SkillSelect, SkillSelectTutorialRemovalDelay));
  }

  private void OnPlayerEntersCover(EventContextBase context)
  {
    StartCoroutine(RemoveTutorial(TutorialPictureSystemHub.TutorialType.Cover, CoverTutorialRemovalDelay));
  }

  private void OnGuiWindowOpens(EventContextBase context)
  {
    ThisCanvas.enabled = false;
  }

  private void OnAllGuiWindowsClose(EventContextBase context)
  {
    ThisCanvas.enabled = true;
  }

  private void OnSpriteCutsceneStarts(EventContextBase context)
  {
    Log("sprite cutscene starts");
    // Swapping the subscriptions makes start and end alternate, so a repeated start before an end
    // is ignored.
    Unsubscribe<SpriteCutsceneStartsEvent>(OnSpriteCutsceneStarts);
    Subscribe<SpriteCutsceneEndsEvent>(OnSpriteCutsceneEnds);
    ThisCanvas.enabled = false;
  }

  private void OnSpriteCutsceneEnds(EventContextBase context)
  {
    Log("sprite cutscene ends");
    Unsubscribe<SpriteCutsceneEndsEvent>(OnSpriteCutsceneEnds);
    Subscribe<SpriteCutsceneStartsEvent>(OnSpriteCutsceneStarts);
    ThisCanvas.enabled = true;
  }

  private bool AddTutorial(TutorialPictureSystemHub.TutorialType tutorialType, Sprite tutorialSprite,
      float hardTimeToLiveLimit)
  {
    if (!ActiveTutorials.ContainsKey(tutorialType))
    {
      Log("Adding new tutorial " + tutorialType + " with time to live " + hardTimeToLiveLimit);

      float spriteRelativeHeight = CalculateSpriteHeightRelativeToScreen(tutorialSprite);
      Image tutorialImage = Instantiate(ImageElementPrefab, transform.position, transform.rotation);

      // Passing false keeps the clone laid out in this canvas's local space instead of its world
      // position, and the scale is reset to one.
      tutorialImage.transform.SetParent(transform, false);
      tutorialImage.transform.localScale = Vector3.one;

      // The image fills the band from cursor - height to cursor across the full width; for
      // example, cursor 0.968 and height 0.2 give 0.768–0.968, and the cursor becomes 0.768.
      tutorialImage.rectTransform.anchorMin = new Vector2(0
          , CurrentMaxAnchorPosition - spriteRelativeHeight);
      tutorialImage.rectTransform.anchorMax = new Vector2(1
          , CurrentMaxAnchorPosition);

      tutorialImage.rectTransform.offsetMin = Vector2.zero;
      tutorialImage.rectTransform.offsetMax = Vector2.zero;
      tutorialImage.rectTransform.anchoredPosition = Vector2.zero;

      tutorialImage.sprite = tutorialSprite;

      // The fade-in starts from the prefab's own alpha.
      StartCoroutine(FadeTutorialImage(tutorialImage, true));
      ActiveTutorials.Add(tutorialType, tutorialImage);
      CurrentMaxAnchorPosition -= spriteRelativeHeight;

      if (hardTimeToLiveLimit > 0)
      {
        // The timed removal checks the dictionary first, so it does nothing if the tutorial was
        // already removed.
        StartCoroutine(RemoveTutorial(tutorialType, hardTimeToLiveLimit));
      }

      return true;
    }
    else
    {
      LogWarning("Tutorial of type " + tutorialType + " is already active!");
    }
    return false;
  }

  private IEnumerator RemoveTutorial(TutorialPictureSystemHub.TutorialType tutorialType, float removalDelay)
  {
    yield return Timeline.WaitForSeconds(removalDelay);

    // Another removal may already have taken this type during the wait.
    if (ActiveTutorials.ContainsKey(tutorialType))
    {
      Log("Removing tutorial " + tutorialType + " after " + removalDelay + "s");
      Image removedTutorialImage = ActiveTutorials[tutorialType];
      // The image leaves the dictionary before its fade, so the re-stacking below skips it.
      ActiveTutorials.Remove(tutorialType);

      yield return StartCoroutine(FadeTutorialImage(removedTutorialImage, false));

      // Re-stacks the remaining images from the top in the dictionary's enumeration order, each
      // moving to sit directly below the one before.
      float newMaxAnchorPosition = 1 - MarginTop;
      foreach (var tutorial in ActiveTutorials)
      {
        float spriteRelativeHeight = CalculateSpriteHeightRelativeToScreen(tutorial.Value.sprite);
        StartCoroutine(MoveTutorialImage(tutorial.Value, newMaxAnchorPosition, spriteRelativeHeight));
        newMaxAnchorPosition -= spriteRelativeHeight;
      }

      CurrentMaxAnchorPosition = newMaxAnchorPosition;
    }
  }

  private IEnumerator FadeTutorialImage(Image tutorialImage, bool fadeIn)
  {
    float lerpProgress = 0;
    float targetAlpha = fadeIn ? 1f : 0f;
    float currentAlpha = tutorialImage.color.a;

    // Each pass lerps from the latest alpha with a growing t, and Mathf.Lerp clamps t at 1, so the
    // target is reached within about 1/FadingSpeed seconds (0.67 s at 1.5).
    while (!Mathf.Approximately(currentAlpha, targetAlpha))
    {
      lerpProgress += Timeline.deltaTime * FadingSpeed;
      // Resets the color to white and changes only the alpha.
      tutorialImage.color = new Color(1f, 1f, 1f, Mathf.Lerp(currentAlpha, targetAlpha, lerpProgress));
      currentAlpha = tutorialImage.color.a;
      yield return Timeline.WaitForSeconds(Timeline.deltaTime);
    }
  }

  private IEnumerator MoveTutorialImage(Image tutorialImage, float targetMaxAnchorY, float spriteRelativeHeight)
  {
    float lerpProgress = 0f;
    float currentMaxAnchorY = tutorialImage.rectTransform.anchorMax.y;

    while (!Mathf.Approximately(currentMaxAnchorY, targetMaxAnchorY))
    {
      // Progress advances at FadingSpeed, so a move, like a fade, ends within about 1/FadingSpeed
      // seconds.
      lerpProgress += Timeline.deltaTime * FadingSpeed;
      tutorialImage.rectTransform.anchorMax = new Vector2(1f, Mathf.Lerp(currentMaxAnchorY, targetMaxAnchorY, lerpProgress));
      currentMaxAnchorY = tutorialImage.rectTransform.anchorMax.y;
      // The bottom anchor follows the top minus the sprite height, so the band keeps its size
      // while it moves.
      tutorialImage.rectTransform.anchorMin = new Vector2(0f, currentMaxAnchorY - spriteRelativeHeight);
      yield return Timeline.WaitForSeconds(Timeline.deltaTime);
    }
  }

  private float CalculateSpriteHeightRelativeToScreen(Sprite sprite)
  {
    Log("Sprite height: " + sprite.texture.height);
    Log("Sprite height relative to screen height: " + (float)sprite.texture.height / ReferenceScreenHeight);
    // Uses the full texture height, for example 108 / 1080 = 0.1.
    return (float)sprite.texture.height / ReferenceScreenHeight;
  }
}
