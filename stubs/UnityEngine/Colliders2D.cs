// Stand-in for Unity's 2D colliders (not Unity): Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D,
// EdgeCollider2D and PhysicsMaterial2D; world shapes come from the transform (position, rotation, scale).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_All = new List<Collider2D>();
        internal int m_Version;
        Vector2 m_Offset;
        bool m_IsTrigger;
        // cached world shape
        List<Piece2D> m_Pieces;
        int m_CacheVersion = -1;
        Vector3 m_CachePos, m_CacheScale;
        Quaternion m_CacheRot;

        public Collider2D() { s_All.Add(this); }

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set { m_Offset = value; m_Version++; } }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        public Rigidbody2D attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody2D>() : null;

        // Present in the physics world: alive, enabled, active in a scene, body simulated.
        internal bool InWorld
        {
            get
            {
                if (!IsAlive(this) || !m_enabled || m_gameObject == null || m_gameObject.IsAsset || !m_gameObject.activeInHierarchy) return false;
                var rb = attachedRigidbody;
                return rb == null || rb.simulated;
            }
        }

        public Bounds bounds
        {
            get
            {
                var pieces = WorldPieces();
                float z = transform.position.z;
                if (pieces.Count == 0) return new Bounds(new Vector3(transform.position.x, transform.position.y, z), Vector3.zero);
                GetAabb(pieces, out Vector2 mn, out Vector2 mx);
                var b = new Bounds();
                b.SetMinMax(new Vector3(mn.x, mn.y, z), new Vector3(mx.x, mx.y, z));
                return b;
            }
        }

        internal static void GetAabb(List<Piece2D> pieces, out Vector2 mn, out Vector2 mx)
        {
            mn = new Vector2(float.MaxValue, float.MaxValue); mx = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in pieces) { mn = Vector2.Min(mn, p.min); mx = Vector2.Max(mx, p.max); }
        }

        internal List<Piece2D> WorldPieces()
        {
            Transform t = transform;
            Vector3 pos = t.position, scale = t.lossyScale;
            Quaternion rot = t.rotation;
            // Shapes are rebuilt from the current transform whenever it or a shape setting has
            // changed, so casts and overlaps see a moved object at once. Unity, with
            // Physics2D.autoSyncTransforms off by default, sees Transform changes only after the
            // next simulation step or a SyncTransforms call.
            if (m_Pieces == null || m_CacheVersion != m_Version || !pos.Equals(m_CachePos) || !scale.Equals(m_CacheScale) || !rot.Equals(m_CacheRot))
            {
                m_Pieces = new List<Piece2D>();
                BuildPieces(t, m_Pieces);
                m_CacheVersion = m_Version; m_CachePos = pos; m_CacheScale = scale; m_CacheRot = rot;
            }
            return m_Pieces;
        }

        internal virtual void BuildPieces(Transform t, List<Piece2D> into) { }

        internal Vector2 World(Transform t, Vector2 local) => t.TransformPoint(new Vector3(local.x + m_Offset.x, local.y + m_Offset.y, 0f));
        internal static float ScaleOf(Transform t) { Vector3 s = t.lossyScale; return Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }

        // Sweeps this collider along direction; fills results nearest first and returns how many.
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results) => Cast(direction, contactFilter, results, float.PositiveInfinity, true);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance) => Cast(direction, contactFilter, results, distance, true);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance, bool ignoreSiblingColliders)
        {
            var rb = attachedRigidbody;
            var hits = Physics2D.ShapeCast(WorldPieces(), bounds.center, direction, distance,
                c => contactFilter.Accepts(c) && c != this && !(ignoreSiblingColliders && rb != null && c.attachedRigidbody == rb));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int n = 0;
            foreach (var c in Physics2D.LiveColliders())
            {
                if (n >= results.Length) break;
                if (c == this || !contactFilter.Accepts(c)) continue;
                if (Physics2D.Overlaps(this, c)) results[n++] = c;
            }
            return n;
        }

        internal override void OnEngineDestroy() { base.OnEngineDestroy(); s_All.Remove(this); }
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 m_Size = new Vector2(1f, 1f);
        public Vector2 size { get => m_Size; set { m_Size = value; m_Version++; } }

        internal override void BuildPieces(Transform t, List<Piece2D> into)
        {
            Vector2 h = m_Size * 0.5f;
            into.Add(Piece2D.Of(new[] { World(t, new Vector2(-h.x, -h.y)), World(t, new Vector2(h.x, -h.y)), World(t, new Vector2(h.x, h.y)), World(t, new Vector2(-h.x, h.y)) },
                0f));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        float m_Radius = 0.5f;
        public float radius { get => m_Radius; set { m_Radius = Math.Max(0f, value); m_Version++; } }
        internal override void BuildPieces(Transform t, List<Piece2D> into) =>
            into.Add(new Piece2D(new[] { World(t, Vector2.zero) }, m_Radius * ScaleOf(t)));
    }

    public class PolygonCollider2D : Collider2D
    {
        readonly List<Vector2[]> m_Paths = new List<Vector2[]>();
        readonly List<List<int[]>> m_Tris = new List<List<int[]>>();

        public PolygonCollider2D()
        {
            var pentagon = new Vector2[5];
            for (int i = 0; i < 5; i++) { float a = Mathf.PI / 2f + i * 2f * Mathf.PI / 5f; pentagon[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.5f; }
            m_Paths.Add(pentagon);
        }

        public int pathCount
        {
            get => m_Paths.Count;
            set
            {
                value = Math.Max(0, value);
                while (m_Paths.Count > value) m_Paths.RemoveAt(m_Paths.Count - 1);
                while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]);
                m_Tris.Clear(); m_Version++;
            }
        }
        public Vector2[] points { get => m_Paths.Count > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; set => SetPath(0, value); }
        public void SetPath(int index, Vector2[] points)
        {
            if (index >= m_Paths.Count) pathCount = index + 1;
            m_Paths[index] = points != null ? (Vector2[])points.Clone() : new Vector2[0];
            m_Tris.Clear(); m_Version++;
        }

        internal override void BuildPieces(Transform t, List<Piece2D> into)
        {
            if (m_Tris.Count != m_Paths.Count) { m_Tris.Clear(); foreach (var p in m_Paths) m_Tris.Add(Geo2D.Triangulate(p)); }
            for (int k = 0; k < m_Paths.Count; k++)
            {
                Vector2[] path = m_Paths[k];
                if (path.Length == 0) continue;
                var w = new Vector2[path.Length];
                for (int i = 0; i < path.Length; i++) w[i] = World(t, path[i]);
                var tris = m_Tris[k];
                if (tris == null) { into.Add(Piece2D.Of(w, 0f)); continue; } // not simple: use its hull
                foreach (var tri in tris) into.Add(Piece2D.Of(new[] { w[tri[0]], w[tri[1]], w[tri[2]] }, 0f));
                if (path.Length < 3) into.Add(Piece2D.Of(w, 0f));
            }
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set { m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; m_Version++; } }

        internal override void BuildPieces(Transform t, List<Piece2D> into)
        {
            for (int i = 0; i + 1 < m_Points.Length; i++)
                into.Add(Piece2D.Of(new[] { World(t, m_Points[i]), World(t, m_Points[i + 1]) }, 0f));
        }
    }
}
