/*
 * Shows either the keyboard key prompt or the controller prompt. The choice is made from the
 * controller state at Start and then again on each connection-change event. SetProgress separately
 * picks the progress sprite.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class MashProgressIndicator : MyBehaviour {
    public SpriteRenderer       KeyRenderer;
    public SpriteRenderer       ControllerRenderer;

    public SpriteRenderer       ProgressRenderer;
    public Sprite[]             ProgressSprites;

    public override void Start()
	{
        base.Start();
        if(InputManager.Instance.ControllerConnected)
        {
            ControllerRenderer.gameObject.SetActive(true);
            KeyRenderer.gameObject.SetActive(false);
        }
        else
        {
            ControllerRenderer.gameObject.SetActive(false);
            KeyRenderer.gameObject.SetActive(true);
        }
        // Starts at the first progress sprite, so the array must not be empty.
        ProgressRenderer.sprite = ProgressSprites[0];
	}


	protected override void SubscribeForEvents()
	{
        base.SubscribeForEvents();
        Subscribe<InputControllerConnectionChangesEvent>(OnControllerChange);
	}

	private void OnControllerChange(EventContextBase context)
	{
        var conContext = context as InputControllerConnectionChangesContext;

        if(conContext.IsControllerConnected)
        {
            ControllerRenderer.gameObject.SetActive(true);
            KeyRenderer.gameObject.SetActive(false);
        }
        else
        {
            ControllerRenderer.gameObject.SetActive(false);
            KeyRenderer.gameObject.SetActive(true);
        }
    }

	public void SetProgress(int prog)
    {
        // Only the upper end is clamped; for example, with 4 sprites, prog 7 gives index 3. prog
        // must not be negative.
        int index = Mathf.Min(prog, ProgressSprites.Length - 1);

        ProgressRenderer.sprite = ProgressSprites[index];
    }
}
