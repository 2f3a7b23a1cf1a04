// Stand-in for Unity's UnityEngine.Rigidbody2D (not Unity): a body integrated each fixed step by Physics2D
// (velocity, gravity, forces, drag); no collision response.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    [Flags] public enum RigidbodyConstraints2D { FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    public sealed class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> s_All = new List<Rigidbody2D>();

        Vector2 m_Velocity, m_Force;

        public Rigidbody2D() { s_All.Add(this); }

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool simulated { get; set; } = true;
        public bool useFullKinematicContacts { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public RigidbodyConstraints2D constraints { get; set; }

        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public float rotation
        {
            get => transform.eulerAngles.z;
            set { Vector3 e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); }
        }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_Velocity += force / mass; else m_Force += force;
        }

        internal bool InWorld => IsAlive(this) && m_gameObject != null && simulated && !m_gameObject.IsAsset && m_gameObject.activeInHierarchy;

        // One fixed step: velocity (with gravity, forces, drag for dynamic bodies).
        internal void Step(float dt, Vector2 gravity)
        {
            if (bodyType == RigidbodyType2D.Static) { m_Force = Vector2.zero; return; }
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                float invMass = mass > 0f ? 1f / mass : 0f;
                m_Velocity += dt * (gravity * gravityScale + m_Force * invMass);
                m_Velocity *= 1f / (1f + dt * drag);
            }
            m_Force = Vector2.zero;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) m_Velocity.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) m_Velocity.y = 0f;
            if (m_Velocity.x != 0f || m_Velocity.y != 0f) position = position + m_Velocity * dt;
        }

        internal override void OnEngineDestroy() { base.OnEngineDestroy(); s_All.Remove(this); }
    }
}
