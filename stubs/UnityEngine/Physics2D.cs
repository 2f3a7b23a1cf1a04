// Stand-in for Unity's UnityEngine.Physics2D and its query types (not Unity): ray, line and shape casts computed
// against the live 2D colliders; each fixed step integrates bodies and sends the trigger and collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        Collider2D m_Collider;
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get => m_Collider; internal set => m_Collider = value; }
        public Transform transform => m_Collider != null ? (m_Collider.attachedRigidbody != null ? m_Collider.attachedRigidbody.transform : m_Collider.transform) : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public struct ColliderDistance2D
    {
        public Vector2 pointA { get; set; }
        public Vector2 pointB { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public bool isValid { get; set; }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public LayerMask layerMask;
        public float minDepth;
        public float maxDepth;

        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }

        internal bool Accepts(Collider2D c)
        {
            if (!useTriggers && c.isTrigger) return false;
            if (useLayerMask && (layerMask.value & (1 << c.gameObject.layer)) == 0) return false;
            if (useDepth) { float z = c.transform.position.z; if (z < minDepth || z > maxDepth) return false; }
            return true;
        }
    }

    /// <summary>
    /// Only the two colliders and the relative velocity are filled; Unity's Collision2D also
    /// carries contact points and the other object's rigidbody, transform and GameObject.
    /// </summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;

        // ---- the live world ----
        internal static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            Collider2D.s_All.RemoveAll(c => ReferenceEquals(c, null) || c.m_destroyed);
            foreach (var c in Collider2D.s_All) if (c.InWorld) list.Add(c);
            return list;
        }

        static bool QueryAccepts(Collider2D c, int layerMask, float minDepth, float maxDepth)
        {
            if (c.isTrigger && !queriesHitTriggers) return false;
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            float z = c.transform.position.z;
            return z >= minDepth && z <= maxDepth;
        }

        static bool AabbHitsSegment(Vector2 mn, Vector2 mx, Vector2 o, Vector2 d, float len)
        {
            float t0 = 0f, t1 = len;
            for (int i = 0; i < 2; i++)
            {
                float oi = o[i], di = d[i], lo = mn[i], hi = mx[i];
                if (Math.Abs(di) < 1e-12f) { if (oi < lo || oi > hi) return false; continue; }
                float a = (lo - oi) / di, b = (hi - oi) / di;
                if (a > b) { float s = a; a = b; b = s; }
                t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
                if (t0 > t1 + 1e-4f) return false;
            }
            return true;
        }

        // All ray hits up to distance, nearest first (one per collider).
        static List<RaycastHit2D> RayAll(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var hits = new List<RaycastHit2D>();
            if (direction.sqrMagnitude < 1e-12f || distance < 0f) return hits;
            Vector2 d = direction.normalized;
            float len = float.IsInfinity(distance) ? 1e6f : distance;
            foreach (var c in LiveColliders())
            {
                if (!QueryAccepts(c, layerMask, minDepth, maxDepth)) continue;
                var pieces = c.WorldPieces();
                if (pieces.Count == 0) continue;
                Collider2D.GetAabb(pieces, out Vector2 mn, out Vector2 mx);
                if (!AabbHitsSegment(mn, mx, origin, d, len)) continue;
                bool inside = false;
                foreach (var p in pieces) if (Geo2D.Contains(p, origin, 0f)) { inside = true; break; }
                if (inside)
                {
                    if (queriesStartInColliders) hits.Add(MakeHit(c, origin, -d, origin, 0f, len));
                    continue;
                }
                float best = float.MaxValue; Vector2 bestN = Vector2.zero;
                foreach (var p in pieces)
                    if (Geo2D.Ray(origin, d, p, out float t, out Vector2 n) && t < best) { best = t; bestN = n; }
                if (best <= len) hits.Add(MakeHit(c, origin + d * best, bestN, origin + d * best, best, len));
            }
            Sort(hits);
            return hits;
        }

        static RaycastHit2D MakeHit(Collider2D c, Vector2 point, Vector2 normal, Vector2 centroid, float t, float len) =>
            new RaycastHit2D { collider = c, point = point, normal = normal, centroid = centroid, distance = t, fraction = len > 0f ? t / len : 0f };

        static void Sort(List<RaycastHit2D> hits)
        {
            hits.Sort((a, b) => a.distance != b.distance ? a.distance.CompareTo(b.distance) : a.collider.GetInstanceID().CompareTo(b.collider.GetInstanceID()));
        }

        // Sweeps a shape (world pieces) along direction; hits nearest first. Shapes already touching count only when moving into them.
        internal static List<RaycastHit2D> ShapeCast(List<Piece2D> shape, Vector2 centroid, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            var hits = new List<RaycastHit2D>();
            if (shape.Count == 0 || direction.sqrMagnitude < 1e-12f || distance < 0f) return hits;
            Vector2 d = direction.normalized;
            float len = float.IsInfinity(distance) ? 1e6f : distance;
            Collider2D.GetAabb(shape, out Vector2 smn, out Vector2 smx);
            Vector2 sweptMin = Vector2.Min(smn, smn + d * len), sweptMax = Vector2.Max(smx, smx + d * len);
            foreach (var c in LiveColliders())
            {
                if (!accept(c)) continue;
                var pieces = c.WorldPieces();
                if (pieces.Count == 0) continue;
                Collider2D.GetAabb(pieces, out Vector2 mn, out Vector2 mx);
                if (mx.x < sweptMin.x || mn.x > sweptMax.x || mx.y < sweptMin.y || mn.y > sweptMax.y) continue;
                float best = float.MaxValue; Vector2 bestN = Vector2.zero; Piece2D bestA = null, bestB = null;
                foreach (var a in shape)
                    foreach (var b in pieces)
                    {
                        var m = Geo2D.Minkowski(a, b);
                        float t; Vector2 n;
                        if (Geo2D.Contains(m, Vector2.zero))
                        {
                            if (!queriesStartInColliders) continue;
                            Geo2D.Penetration(m, out n, out _);
                            if (Vector2.Dot(d, n) >= -1e-6f) continue;
                            t = 0f;
                        }
                        else if (!Geo2D.Ray(Vector2.zero, d, m, out t, out n)) continue;
                        if (t < best) { best = t; bestN = n; bestA = a; bestB = b; }
                    }
                if (bestA == null || best > len) continue;
                Vector2 move = d * best;
                var moved = new Piece2D(Array.ConvertAll(bestA.v, q => q + move), bestA.r);
                Vector2 point = Geo2D.ContactPoint(moved, bestB, bestN);
                hits.Add(MakeHit(c, point, bestN, centroid + move, best, len));
            }
            Sort(hits);
            return hits;
        }

        // ---- public queries ----
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var hits = RayAll(origin, direction, distance, layerMask, minDepth, maxDepth);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            RayAll(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity).ToArray();

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            var hits = RayAll(start, end - start, (end - start).magnitude, layerMask, float.NegativeInfinity, float.PositiveInfinity);
            return hits.Count > 0 ? hits[0] : default;
        }
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask) =>
            RayAll(start, end - start, (end - start).magnitude, layerMask, float.NegativeInfinity, float.PositiveInfinity).ToArray();

        static List<RaycastHit2D> BoxCastList(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            Quaternion q = Quaternion.Euler(0f, 0f, angle);
            Vector2 h = size * 0.5f;
            var corners = new Vector2[4];
            Vector2[] local = { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
            for (int i = 0; i < 4; i++) corners[i] = origin + (Vector2)(q * (Vector3)local[i]);
            var shape = new List<Piece2D> { Piece2D.Of(corners, 0f) };
            return ShapeCast(shape, origin, direction, distance, c => QueryAccepts(c, layerMask, float.NegativeInfinity, float.PositiveInfinity));
        }
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            var hits = BoxCastList(origin, size, angle, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) =>
            BoxCastList(origin, size, angle, direction, distance, layerMask).ToArray();

        public static ColliderDistance2D Distance(Collider2D colliderA, Collider2D colliderB)
        {
            var r = new ColliderDistance2D();
            if (colliderA == null || colliderB == null || colliderA == colliderB) return r;
            var pa = colliderA.WorldPieces(); var pb = colliderB.WorldPieces();
            float best = float.MaxValue;
            foreach (var a in pa)
                foreach (var b in pb)
                {
                    float d = Geo2D.Distance(a, b, out Vector2 ca, out Vector2 cb);
                    if (d < best) { best = d; r.pointA = ca; r.pointB = cb; }
                }
            if (best == float.MaxValue) return r;
            r.distance = best;
            Vector2 ab = r.pointB - r.pointA;
            r.normal = ab.sqrMagnitude > 1e-12f ? (best < 0f ? ab.normalized : -ab.normalized) : Vector2.zero;
            r.isValid = true;
            return r;
        }

        internal static bool Overlaps(Collider2D a, Collider2D b)
        {
            foreach (var pa in a.WorldPieces())
                foreach (var pb in b.WorldPieces())
                {
                    if (pa.max.x < pb.min.x || pb.max.x < pa.min.x || pa.max.y < pb.min.y || pb.max.y < pa.min.y) continue;
                    if (Geo2D.Contains(Geo2D.Minkowski(pa, pb), Vector2.zero)) return true;
                }
            return false;
        }

        // ---- the fixed step: bodies, then contacts and their messages ----
        sealed class Contact { public Collider2D a, b; public bool trigger; }
        static readonly Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();
        static readonly List<long> s_ContactOrder = new List<long>();

        internal static void EngineFixedStep(float dt)
        {
            Rigidbody2D.s_All.RemoveAll(rb => ReferenceEquals(rb, null) || rb.m_destroyed);
            foreach (var rb in Rigidbody2D.s_All.ToArray()) if (rb.InWorld) rb.Step(dt, gravity);

            var live = LiveColliders();
            var boxes = new List<(Collider2D c, Vector2 mn, Vector2 mx)>(live.Count);
            foreach (var c in live)
            {
                var pieces = c.WorldPieces();
                if (pieces.Count == 0) continue;
                Collider2D.GetAabb(pieces, out Vector2 mn, out Vector2 mx);
                boxes.Add((c, mn, mx));
            }
            boxes.Sort((p, q) => p.mn.x != q.mn.x ? p.mn.x.CompareTo(q.mn.x) : p.c.GetInstanceID().CompareTo(q.c.GetInstanceID()));

            var now = new Dictionary<long, Contact>();
            var order = new List<long>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count && boxes[j].mn.x <= boxes[i].mx.x; j++)
                {
                    var (a, amn, amx) = boxes[i]; var (b, bmn, bmx) = boxes[j];
                    if (amx.y < bmn.y || bmx.y < amn.y) continue;
                    // Pairs are not filtered by layer here, so any overlapping pair that passes
                    // Interacts gets messages; Unity also drops pairs whose layers are set not to
                    // collide in the layer collision matrix, or that Physics2D.IgnoreCollision has
                    // paired.
                    if (!Interacts(a, b, out bool trigger) || !Overlaps(a, b)) continue;
                    if (a.GetInstanceID() > b.GetInstanceID()) { var s = a; a = b; b = s; }
                    long key = Key(a, b);
                    now[key] = new Contact { a = a, b = b, trigger = trigger };
                    order.Add(key);
                }
            order.Sort();

            var previous = new List<long>(s_ContactOrder);
            var prevMap = new Dictionary<long, Contact>(s_Contacts);
            s_Contacts.Clear(); s_ContactOrder.Clear();
            foreach (var k in order) { s_Contacts[k] = now[k]; s_ContactOrder.Add(k); }

            foreach (var k in previous)
            {
                if (now.TryGetValue(k, out var cur) && cur.trigger == prevMap[k].trigger) continue;
                var old = prevMap[k];
                Send(old, old.trigger ? "OnTriggerExit2D" : "OnCollisionExit2D");
            }
            foreach (var k in order)
            {
                var c = now[k];
                bool stay = prevMap.TryGetValue(k, out var old) && old.trigger == c.trigger;
                Send(c, c.trigger ? (stay ? "OnTriggerStay2D" : "OnTriggerEnter2D") : (stay ? "OnCollisionStay2D" : "OnCollisionEnter2D"));
            }
        }

        static long Key(Collider2D a, Collider2D b) => ((long)a.GetInstanceID() << 32) ^ (uint)b.GetInstanceID();

        // Unity's rule: a pair needs a non-static body on one side; a collision (no trigger) needs a dynamic body
        // or a kinematic one with full kinematic contacts; colliders on the same body never touch.
        static bool Interacts(Collider2D a, Collider2D b, out bool trigger)
        {
            trigger = a.isTrigger || b.isTrigger;
            var ra = a.attachedRigidbody; var rb = b.attachedRigidbody;
            if (ra != null && ra == rb) return false;
            bool aMoves = ra != null && ra.bodyType != RigidbodyType2D.Static, bMoves = rb != null && rb.bodyType != RigidbodyType2D.Static;
            if (!aMoves && !bMoves) return false;
            if (trigger) return true;
            bool aFull = ra != null && (ra.bodyType == RigidbodyType2D.Dynamic || (ra.bodyType == RigidbodyType2D.Kinematic && ra.useFullKinematicContacts));
            bool bFull = rb != null && (rb.bodyType == RigidbodyType2D.Dynamic || (rb.bodyType == RigidbodyType2D.Kinematic && rb.useFullKinematicContacts));
            return aFull || bFull;
        }

        // Sends the message to each collider's object, and to its body's object when that is another one.
        static void Send(Contact c, string message)
        {
            SendTo(c.a, c.b, message, c.trigger);
            SendTo(c.b, c.a, message, c.trigger);
        }

        static void SendTo(Collider2D self, Collider2D other, string message, bool trigger)
        {
            if (ReferenceEquals(self, null) || self.m_destroyed || self.gameObject == null || self.gameObject.m_destroyed) return;
            object arg = other;
            if (!trigger)
            {
                var rs = self.attachedRigidbody; var ro = other.m_destroyed ? null : other.attachedRigidbody;
                arg = new Collision2D
                {
                    collider = other, otherCollider = self,
                    relativeVelocity = (ro != null ? ro.velocity : Vector2.zero) - (rs != null ? rs.velocity : Vector2.zero)
                };
            }
            GameObject go = self.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != go && !body.gameObject.m_destroyed) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
