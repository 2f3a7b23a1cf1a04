/*
 * Plays a ProCamera2D cinematic when something enters the hub's trigger area, and announces its
 * start and end. Start waits in a coroutine for the GameControl and ProCamera2D instances, then
 * gives the camera to the cinematic. Entering the area may send CinematicStartsEvent, then plays
 * the cinematic and polls for its end, which sends CinematicEndsEvent with either EndingMessage or
 * an empty message.
 */
using System.Collections;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class CameraCinematicSystemHub:SystemHub {
  public enum CinematicPauseMode {NoChange,PauseGame,SuppressInput}

  public ProCamera2DCinematics CinematicsToPlay;
  [Tooltip("Send message when cinematic ends?")]
  public bool SendEndingMessage;
  [Tooltip("Content of Message sent. Suggested message is the name of cinematic.")]
  public string EndingMessage;
  [Tooltip("Whether the game should be paused (Pause Game), the Player should unsubscribe from Input events (Suppress Input) or nothing should happen (NoChange)")]
  public CinematicPauseMode PauseMode = CinematicPauseMode.PauseGame;

  public override void Start()
  {
    base.Start();
    StartCoroutine(AssignCameraDelayed());
  }

  protected override void SubscribeForEvents()
  {
    base.SubscribeForEvents();
    SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEnters,this);
  }

  private void OnPlayerEnters(EventContextBase context)
  {
    // Leaving the area plays nothing.
    if(!(context as AreaEventContext).IsEntering)
      return;
    Log("Player enters cinematic trigger");
    if(CinematicsToPlay != null)
    {
      if(PauseMode != CinematicPauseMode.NoChange)
      {
        // The start event is sent only when PauseMode isn't NoChange, but the end event is sent in
        // every case.
        Notify<CinematicStartsEvent>(new CinematicEventContext(this,string.Empty));
      }
      CinematicsToPlay.Play();
      StartCoroutine(CheckTheCinematicEnd());
    }
  }

  public IEnumerator CheckTheCinematicEnd()
  {
    // Waits EndDuration first, then checks IsPlaying every 0.1 seconds until it turns false.
    yield return new WaitForSeconds(CinematicsToPlay.EndDuration);
    while(true)
    {
      if(CinematicsToPlay.IsPlaying)
      {
        yield return new WaitForSeconds(0.1f);
      }
      else
      {
        break;
      }
    }
    if(SendEndingMessage)
    {
      Notify<CinematicEndsEvent>(new CinematicEventContext(this,EndingMessage));
    }
    else
    {
      Notify<CinematicEndsEvent>(new CinematicEventContext(this,string.Empty));
    }
  }

  public IEnumerator AssignCameraDelayed()
  {
    // Polls on each fixed update, so the cinematic has no camera until both singletons exist.
    while(GameControl.Instance == null || ProCamera2D.Instance == null)
    {
      yield return new WaitForFixedUpdate();
    }
    Debug.Log("Cinematics have a camera reference.");
    CinematicsToPlay.ProCamera2D = ProCamera2D.Instance; 
  }  
}
