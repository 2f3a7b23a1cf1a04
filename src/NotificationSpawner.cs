/*
 * Turns notification and score events into spawned Notification prefabs. A normal request spawns
 * at once unless Block is set, and each spawn sets Block for half a second through BlockSpawn.
 * Requests that arrive while blocked are queued in NotificationsToSpawn, and a coroutine releases
 * them one at a time in arrival order whenever Block clears. Every spawned object goes through
 * SetupNotification, which applies the sorting layer and order, parents it under
 * NotificationParent and places it. Score notifications bypass the block and queue and pick a
 * Spine animation by score value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NotificationSpawner : MyBehaviour 
{
    /// <summary>
    /// Holds a request so it can wait in the queue after its event context is gone.
    /// </summary>
    public class NotificationData
    {
        public NotificationTypes NotifType;
        public string Text;
        public Sprite BackgroundSprite;
        public Vector2 InitialPosition;

        public NotificationData(NotificationTypes type, string text, Sprite sprite, Vector2 initPos)
        {
            NotifType = type;
            Text = text;
            BackgroundSprite = sprite;
            InitialPosition = initPos;
        }
        public NotificationData(NotificationContext context)
        {
            NotifType = context.NotificationType;
            Text = context.Text;
            BackgroundSprite = context.BackgroundSprite;
            InitialPosition = context.InitialPosition;
        }
    }

    public enum NotificationTypes
    {
        Generic,
        Checkpoint,
        Bloodsucking,
        Item
    }
    [System.Serializable]
    public class TuppleIntString
    {
        [SerializeField]
        public int key;
        [SerializeField]
        public string value;
    }

    public Notification checkpointNotificationPrefab;
    public Notification bloodsuckNotificationPrefab;
    public Notification itemPickNotificationPrefab;
    public Notification genericNotificationPrefab;
    public Notification scorePointsNotificationPrefab;

    /// <summary>
    /// Searched linearly, so with duplicate keys only the first entry is used.
    /// </summary>
    public TuppleIntString[] scoreAnimations;

    [TooltipAttribute("Sorting order along Z axis for rendering.")]
    public int SortingOrder = 11;
    [TooltipAttribute("Sorting layer for rendering.")]
    public string SortingLayer = "Forward";

    public GameObject NotificationParent;

    public List<NotificationData> NotificationsToSpawn;
    /// <summary>
    /// True for half a second after each spawn; while set, new requests are queued rather than
    /// spawned.
    /// </summary>
    [ReadOnlyAttribute]
    public bool Block;
    /// <summary>
    /// Handle to the running queue-draining coroutine, or null when none is running.
    /// </summary>
    Coroutine SpawnCoroutine;

    public override void Start()
    {
        base.Start();
        // Replaces any serialized contents with an empty queue.
        NotificationsToSpawn = new List<NotificationData>();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<NotificationSpawnEvent>(OnNotificationSpawn, false);
        this.Subscribe<ScoreNotificationSpawnEvent>(SpawnScoreNotification, false);
    }

    public void SpawnScoreNotification(EventContextBase context)
    {
        ScoreNotificationSpawnEventContext castedContext = context as ScoreNotificationSpawnEventContext;
        if (scorePointsNotificationPrefab == null)
        {
            return;
        }
        Notification scoreNotificationObject = Instantiate(scorePointsNotificationPrefab);
        // Score notifications ignore Block and do not start BlockSpawn, so they never wait in the
        // queue.
        SetupNotification(scoreNotificationObject, castedContext.InitialPostion);
        string aniamtionName = GetScoreAnimationName(castedContext.ScoreValue);
        // An empty result means no key matched, and the skeleton's animation is left unchanged.
        if (aniamtionName != string.Empty)
        {
            // Requires spineSkeleton to be set on the score prefab; plays once on track 0.
            scoreNotificationObject.spineSkeleton.state.SetAnimation(0, aniamtionName, false);
        }
    }

    public void OnNotificationSpawn(EventContextBase context)
    {
        NotificationContext castedContext = context as NotificationContext;
        if(castedContext == null)
        {
            Log("No context recieved.");
            return;
        }
        NotificationData newNotifData = new NotificationData(castedContext);

//        spawns the notification

        if(!Block)
        {
            // Spawning here sets Block, so a request arriving within the next half second is
            // queued.
            SpawnNotification(newNotifData);
        }
//        puts it in the queue and restarts the coroutine
        else
        {
            NotificationsToSpawn.Add(newNotifData);

            // Restarting is lossless because the queue itself holds the pending items; the new
            // coroutine starts again at the head of the list.
            if(SpawnCoroutine != null)
            {
                StopCoroutine(SpawnCoroutine);
            }
            SpawnCoroutine = StartCoroutine(NotificationBlockCheck());
        }
    }

    public void SpawnNotification(NotificationData data)
    {
        // Started first so Block becomes true synchronously, which also holds when the prefab
        // lookup below fails.
        StartCoroutine(BlockSpawn());

        Notification newNotificationObject = null;
        // A type with no case leaves the object null, which the check below reports.
        switch(data.NotifType)
        {
            case NotificationTypes.Checkpoint:
                newNotificationObject = Instantiate(checkpointNotificationPrefab);
            break;
            case NotificationTypes.Bloodsucking:
                newNotificationObject = Instantiate(bloodsuckNotificationPrefab);
            break;
            case NotificationTypes.Item:
                newNotificationObject = Instantiate(itemPickNotificationPrefab);
            break;
            case NotificationTypes.Generic:
                newNotificationObject = Instantiate(genericNotificationPrefab);
            break;
        }
        if (newNotificationObject == null)
        {
            Log("[NotificationSpawner] - Failed to create " + data.NotifType.ToString() + " notification object.");
            return;
        }
        // The data overload handles text and sprite on top of the shared position and sorting
        // setup.
        SetupNotification(newNotificationObject, data);
    }

    public void SetupNotification(Notification notificationObject, NotificationData data)
    {
        SetupNotification(notificationObject, data.InitialPosition);

        // Empty text keeps whatever text the prefab's TextMesh already has; non-empty text
        // requires the prefab to have a textmesh.
        if(data.Text.Length > 0)
        {
            notificationObject.textmesh.text = data.Text;
        }

        if(data.BackgroundSprite != null)
        {
            notificationObject.spriteRender.sprite = data.BackgroundSprite;
        }
    }

    /// <summary>
    /// The text mesh and Spine renderers get both sorting layer and order, but the sprite renderer
    /// gets only the layer and keeps its own order.
    /// </summary>
    public void SetupNotification(Notification notificationObject, Vector2 initialPosition)
    {
        if (notificationObject.textmesh != null)
        {
            var meshRenderer = notificationObject.textmesh.GetComponent<MeshRenderer>();
            meshRenderer.sortingLayerName = SortingLayer;
            meshRenderer.sortingOrder = SortingOrder;
        }

        if (notificationObject.spriteRender != null)
        {
            notificationObject.spriteRender.sortingLayerName = SortingLayer;
        }
        if (notificationObject.spineRenderer != null)
        {
            notificationObject.spineRenderer.sortingLayerName = SortingLayer;
            notificationObject.spineRenderer.sortingOrder = SortingOrder;
        }
        // The parent is set first and the position is then assigned in world space; the Vector2
        // places the object at z = 0.
        notificationObject.transform.parent = NotificationParent.transform;
        notificationObject.transform.position = initialPosition;
    }

    public string GetScoreAnimationName(int key)
    {
        for (int i = 0; i < scoreAnimations.Length; i++)
        {
            if (scoreAnimations[i].key == key)
            {
                return scoreAnimations[i].value;
            }
        }
        return string.Empty;
    }
    
    /// <summary>
    /// A block window that spans one spawn; Block clears after half a second on the Timeline clock.
    /// </summary>
    public IEnumerator BlockSpawn()
    {
        Block = true;
        yield return Timeline.WaitForSeconds(.5f);
        Block = false;
    }
    /// <summary>
    /// Drains the queue in arrival order. Each spawn sets Block again, so queued items come out
    /// about half a second apart, with Block checked once per fixed-update step.
    /// </summary>
    public IEnumerator NotificationBlockCheck()
    {
        while(NotificationsToSpawn.Count > 0)
        {
            while(Block)
            {
                yield return new WaitForFixedUpdate();
            }

            SpawnNotification(NotificationsToSpawn[0]);
            // The head is removed only after it has spawned, so a restarted coroutine never skips
            // it.
            NotificationsToSpawn.RemoveAt(0);

        }
        // Marks that no drain is running, so the next queued request starts a fresh one.
        SpawnCoroutine = null;
    }
}
