/*
 * Runs a one-shot rock trap: a trip-wire event swings the lid open, and after TimeToLive the rocks
 * fade out and are deactivated. Start records each rock renderer and its world position so that
 * OnRespawn can put the rocks back. Whether a respawn resets the trap is fixed when the player
 * reaches a respawn point: if the trap had already fired, later respawns leave it sprung. Saved
 * state holds only Triggered.
 */
using UnityEngine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;


public class FallingRocksSystemHub : SystemHubBase, ISerializeLevelObject
{
    public bool PositiveDirection = true;
    public Transform LidObject;
    public Transform RocksParent;
    public float TimeToOpen = 1.0f;
    public float TimeToLive = 5;

    // ISerializeLevelObject implementation
    public string serializationTag;
    public string SerializationTag { get { return serializationTag; } }

    private bool Triggered;

    private List<SpriteRenderer> Rocks;
    private List<Vector2> OriginalPositions;

    private Coroutine DisappearCoroutine;
    private Coroutine OpenCoroutine;
    private bool ShouldRespawn;

    public override void Start()
    {
        base.Start();

        Triggered = false;

        Rocks = new List<SpriteRenderer>();
        OriginalPositions = new List<Vector2>();

        // GetComponentsInChildren includes RocksParent itself if it has a SpriteRenderer, and by
        // default it returns only active objects.
        var renderers = RocksParent.GetComponentsInChildren<SpriteRenderer>();
       
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                Rocks.Add(renderers[i]);
                OriginalPositions.Add(renderers[i].transform.position);
            }
        }

        ShouldRespawn = true;
    }

    #region EventProcessing

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<TripWireActivatedEvent>(OnTrapActivated, this, false);
        this.Subscribe<PlayerEntersRespawnPointEvent>(OnRespawnEnter);
        this.Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    private void OnRespawnEnter(EventContextBase context)
    {
        // Notify child systems
        this.NotifyChildren<PlayerEntersRespawnPointEvent>(context, false);

        // Once ShouldRespawn is false it is never set back here, so a trap sprung before a
        // checkpoint stays sprung for every later respawn, until loaded data sets the flag again.
        if (ShouldRespawn)
        {
            // Track if should respawn, 
            ShouldRespawn = !Triggered;
        }
    }

    private void OnRespawn(EventContextBase context)
    {
        if (!ShouldRespawn)
        {
            return;
        }

        // Notify child systems
        this.NotifyChildren<RespawnStartsEvent>(context, false);

        // Stops a pending lid swing and fade so neither can hide the rocks that were just restored.
        if (OpenCoroutine != null)
        {
            StopCoroutine(OpenCoroutine);
        }

        if (DisappearCoroutine != null)
        {
            StopCoroutine(DisappearCoroutine);
        }

        Triggered = false;

        LidObject.rotation = Quaternion.Euler(Vector3.zero);

        // Rocks and OriginalPositions are filled together in Start, so index i refers to the same
        // rock in both lists.
        for (int i = 0; i < Rocks.Count; i++)
        {
            Rocks[i].transform.position = OriginalPositions[i];
            Rocks[i].gameObject.SetActive(true);
            Rocks[i].color = Color.white;
        }
    }

    private void OnTrapActivated(EventContextBase context)
    {
        // Further trip-wire events are ignored until a respawn clears Triggered.
        if (!Triggered)
        {
            Triggered = true;
            OpenCoroutine = StartCoroutine(OpenSingleDoor());
        }
    }

    #endregion

    #region Serialization

    public SerializationDataBase GetSerializationData()
    {
        return new TrapBasicData(SerializationTag)
        {
            Triggered = Triggered,
        };
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        var dat = data as TrapBasicData;
        Triggered = dat.Triggered;

        // A trap saved as triggered keeps its rocks hidden and is not reset by respawns.
        ShouldRespawn = !Triggered;

        for (int i = 0; i < Rocks.Count; i++)
        {
            Rocks[i].gameObject.SetActive(!Triggered);
        }
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        Triggered = reader.Read<bool>();

        ShouldRespawn = !Triggered;

        for (int i = 0; i < Rocks.Count; i++)
        {
            Rocks[i].gameObject.SetActive(!Triggered);
        }
    }

    public void OnLevelLoaded()
    {

    }

    #endregion

    public IEnumerator OpenSingleDoor()
    {
        // The lid turns at 90/TimeToOpen degrees per second toward ±90. With TimeToOpen 1 and a
        // 0.02 step it reaches 90 after 50 steps; with 0.03 steps and TimeToOpen 0.5 it ends at
        // 91.8.
        float delta = (PositiveDirection) ? (90 / TimeToOpen) : (-90 / TimeToOpen);
        float time = 0;

        while (time < TimeToOpen)
        {
            time += Timeline.fixedDeltaTime;

            LidObject.localRotation = Quaternion.Euler(0, 0, delta * time);

            yield return new WaitForFixedUpdate();
        }

        // The handle is stored so that OnRespawn can stop the fade as well as the swing.
        DisappearCoroutine = StartCoroutine(DisappearRocks());
    }

    public IEnumerator DisappearRocks()
    {
        yield return Timeline.WaitForSeconds(TimeToLive);

        float time = 0;
        // Alpha drops by one fixed step per frame from 1, so the fade lasts about a second (50
        // steps at 0.02) before every rock is deactivated.
        while (time < 1.0f)
        {
            var col = Color.white;
            col.a = 1 - time;

            for (int i = 0; i < Rocks.Count; i++)
            {
                Rocks[i].color = col;
            }

            time += Time.fixedDeltaTime;

            yield return new WaitForFixedUpdate();
        }

        for (int i = 0; i < Rocks.Count; i++)
        {
            Rocks[i].gameObject.SetActive(false);
        }
    }
}
