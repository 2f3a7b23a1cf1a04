/*
 * Opens a lock once its health reaches zero. Its collider is switched off, and it slides along
 * Direction while fading out over SlideDuration. Respawn restores its start position, full colour
 * and collider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShootableLock : MyBehaviour {
    public BoxCollider2D LockCollider;
    [Header("Visuals")]
    public Vector2 Direction;
    public SpriteRenderer LockSprite;
    public float SlideDuration = 2;
    Vector2 OriginalPosition;
    bool ShotDown;
    public override void Start()
    {
        base.Start();
        OriginalPosition = transform.position;
    }
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<HealthChangesEvent>(OnHealthChange);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }
    void OnRespawn(EventContextBase context)
    {
        transform.position = OriginalPosition;
        LockSprite.color = Color.white;
        LockCollider.enabled = true;
        ShotDown = false;
    }
    void OnHealthChange(EventContextBase context)
    {
        // ShotDown lets the slide start only once until respawn clears it.
        if (ShotDown == false)
        {
            HealthChangesContext h = context as HealthChangesContext;
            if (h.CurrentHealth <= 0)
            {
                StartCoroutine(SlideDown());
                ShotDown = true;
            }
        }
    }
    public IEnumerator SlideDown()
    {
        LockCollider.enabled = false;
        float time = 0;
        Color col = Color.white;
        while(time<SlideDuration)
        {
            time += Timeline.fixedDeltaTime;
            // The offset grows with elapsed time, so total travel is Direction times
            // SlideDuration. Direction (0,-1) with SlideDuration 2 ends two units below the start,
            // as alpha falls from 1 to 0.
            transform.position = OriginalPosition + Direction * time;
            col.a = 1- (time/SlideDuration);
            LockSprite.color = col;
            yield return new WaitForFixedUpdate();
        }
       
    }

}
