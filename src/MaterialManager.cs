/*
 * Spawns particle effects where shots enter or leave colliders. On SpawnPenetrationEffectEvent it
 * picks an effect by the collider's material tag and the entry or exit type, and places it on the
 * collider's edge along the shot line. The effect is parented under MasksHolder's dynamic objects,
 * played, and destroyed after its start lifetime. The static Instance holds one manager at a time,
 * and replacing it destroys the previous one's GameObject.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

    public class MaterialManager : MyBehaviour
    {
        // Fields
        static MaterialManager singleton;

        [Serializable]
        public class PenetrationEffect
        {
            public string MaterialTag;
            public ParticleSystem Effect;
        }
        public List<PenetrationEffect> MaterialShotPentrations;
        public List<PenetrationEffect> MaterialShotStop;

        // Properties
        public static MaterialManager Instance
        {
            // Setting a new instance destroys the old singleton's whole GameObject first.
            // Assigning the current instance again destroys its own GameObject.
            get => singleton;

            set
            {
                if (singleton != null)
                    Destroy(singleton.gameObject);

                singleton = value;
            }
        }

        // Methods
        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();

            Subscribe<SpawnPenetrationEffectEvent>(OnPenetrationSpawn, false);
        }

        private void OnPenetrationSpawn(EventContextBase context)
        {
            // The event context is expected to be a PenetrationEffectEventContext; its tag, type,
            // rotation and collider drive the lookup and placement.
            var pEffectContext = (context as PenetrationEffectEventContext);
            var pEffect = GetPenetrationEffect(pEffectContext.ColliderTag, pEffectContext.Type);

            // Materials with no configured effect for this type produce nothing.
            if (pEffect == null) return;

            var spawned = Instantiate(
                pEffect.Effect.gameObject, 
                GetSpawnPoint(pEffectContext), 
                pEffectContext.ShotRotation, 
                MasksHolder.Instance.DynamicObjectsParent.transform);
            var particles = spawned.GetComponent<ParticleSystem>();

            particles.Play();

            this.StartCoroutine(DestroyAfterTime(particles));
        }

        public PenetrationEffect GetPenetrationEffect(string tag, PenetrationEffectEventContext.EffectType type)
        {
            // Exit effects come from MaterialShotPentrations and entry effects from
            // MaterialShotStop. The tag comparison is case-sensitive, and the first match wins.
            if (type == PenetrationEffectEventContext.EffectType.Exit)
            {
                if (MaterialShotPentrations.Count > 0)
                    for (int i = 0; i < MaterialShotPentrations.Count; i++)
                        if (string.Compare(MaterialShotPentrations[i].MaterialTag, tag) == 0)
                            return MaterialShotPentrations[i];
            }
            else if (type == PenetrationEffectEventContext.EffectType.Entry)
            {
                if (MaterialShotStop.Count > 0)
                    for (int i = 0; i < MaterialShotStop.Count; i++)
                        if (string.Compare(MaterialShotStop[i].MaterialTag, tag) == 0)
                            return MaterialShotStop[i];
            }

            return null;
        }

        public Vector2 GetSpawnPoint(PenetrationEffectEventContext context)
        {
            if (context.Collider is BoxCollider2D)
            {
                // Intersects the box with a line through PenetrationPoint at the shot's z angle;
                // the first point is used for entry and the second for exit.
                var res = MyMathf.BoxLineInterSection(context.Collider as BoxCollider2D, context.PenetrationPoint, context.ShotRotation.eulerAngles.z);

                switch (context.Type)
                {
                    case PenetrationEffectEventContext.EffectType.Exit:
                        return res[1];
                    case PenetrationEffectEventContext.EffectType.Entry:
                        return res[0];
                }
            }
            else if (context.Collider is EdgeCollider2D)
            {
                return MyMathf.EdgeLineInterSection(context.Collider as EdgeCollider2D, context.PenetrationPoint, context.ShotRotation.eulerAngles.z);
            }
            
            // Other collider shapes fall back to the raw penetration point.
            return context.PenetrationPoint;
        }

        public IEnumerator DestroyAfterTime(ParticleSystem particle)
        {
            // Waits for the constant start lifetime of the particles, then removes the spawned
            // object.
            yield return Timeline.WaitForSeconds(particle.main.startLifetime.constant);

            Destroy(particle.gameObject);
        }
    }
