// Geometry for the stand-in of Unity's 2D physics (not Unity, not Box2D): convex pieces with a rounding radius,
// ray and sweep tests by Minkowski difference, closest points, ear-clipping triangulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A convex hull (counter-clockwise when it has 3+ points; a segment or a point otherwise) grown by radius r.
    internal sealed class Piece2D
    {
        public Vector2[] v;
        public float r;
        public Vector2 min, max;

        public Piece2D(Vector2[] hull, float r)
        {
            v = hull; this.r = r;
            min = new Vector2(float.MaxValue, float.MaxValue); max = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in v) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            min -= new Vector2(r, r); max += new Vector2(r, r);
        }
        public static Piece2D Of(IList<Vector2> pts, float r) => new Piece2D(Geo2D.Hull(pts), r);
    }

    internal static class Geo2D
    {
        public const float Tol = 1e-5f;

        public static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        public static Vector2[] Hull(IList<Vector2> input)
        {
            var pts = new List<Vector2>(input);
            pts.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            var uniq = new List<Vector2>();
            foreach (var p in pts) if (uniq.Count == 0 || (uniq[uniq.Count - 1] - p).sqrMagnitude > 1e-12f) uniq.Add(p);
            if (uniq.Count < 3) return uniq.ToArray();
            var h = new Vector2[uniq.Count * 2];
            int k = 0;
            for (int i = 0; i < uniq.Count; i++)
            {
                while (k >= 2 && Cross(h[k - 1] - h[k - 2], uniq[i] - h[k - 2]) <= 0f) k--;
                h[k++] = uniq[i];
            }
            for (int i = uniq.Count - 2, lo = k + 1; i >= 0; i--)
            {
                while (k >= lo && Cross(h[k - 1] - h[k - 2], uniq[i] - h[k - 2]) <= 0f) k--;
                h[k++] = uniq[i];
            }
            if (k < 3) return new[] { uniq[0], uniq[uniq.Count - 1] };
            var res = new Vector2[k - 1];
            Array.Copy(h, res, k - 1);
            return res;
        }

        public static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 q)
        {
            Vector2 e = b - a;
            float l2 = e.sqrMagnitude;
            if (l2 <= 0f) return a;
            float s = Mathf.Clamp01(Vector2.Dot(q - a, e) / l2);
            return a + e * s;
        }

        static bool InsidePolygon(Vector2[] v, Vector2 q)
        {
            for (int i = 0; i < v.Length; i++)
            {
                Vector2 a = v[i], e = v[(i + 1) % v.Length] - a;
                if (Cross(e, q - a) < -Tol * e.magnitude) return false;
            }
            return true;
        }

        // Distance from q to the hull (0 inside a 3+ point hull) and the closest hull point.
        public static float DistToHull(Vector2[] v, Vector2 q, out Vector2 closest)
        {
            closest = q;
            if (v.Length >= 3 && InsidePolygon(v, q)) return 0f;
            float best = float.MaxValue;
            int n = v.Length;
            for (int i = 0; i < n; i++)
            {
                Vector2 c = ClosestOnSegment(v[i], v[(i + 1) % n], q);
                float d = (c - q).sqrMagnitude;
                if (d < best) { best = d; closest = c; }
            }
            return (float)Math.Sqrt(best);
        }

        // Point inside or on the rounded piece.
        public static bool Contains(Piece2D p, Vector2 q, float tol = Tol) => DistToHull(p.v, q, out _) <= p.r + tol;

        // Minkowski difference B - A: A moved by s overlaps B exactly when s lies in it.
        public static Piece2D Minkowski(Piece2D a, Piece2D b)
        {
            var pts = new List<Vector2>(a.v.Length * b.v.Length);
            foreach (var pb in b.v) foreach (var pa in a.v) pts.Add(pb - pa);
            return new Piece2D(Hull(pts), a.r + b.r);
        }

        // Ray from o along unit d entering the rounded piece from outside: distance t and the surface normal.
        public static bool Ray(Vector2 o, Vector2 d, Piece2D p, out float t, out Vector2 normal)
        {
            t = float.MaxValue; normal = Vector2.zero;
            int n = p.v.Length;
            if (n >= 2)
            {
                int edges = n == 2 ? 1 : n;
                for (int i = 0; i < edges; i++)
                {
                    Vector2 a = p.v[i], b = p.v[(i + 1) % n], e = b - a;
                    Vector2 nrm = new Vector2(e.y, -e.x).normalized;
                    for (int side = 0; side < (n == 2 ? 2 : 1); side++)
                    {
                        if (side == 1) nrm = -nrm;
                        if (Vector2.Dot(d, nrm) >= 0f) continue;
                        Vector2 a2 = a + nrm * p.r;
                        float den = Cross(d, e);
                        if (Math.Abs(den) < 1e-12f) continue;
                        Vector2 ao = a2 - o;
                        float tt = Cross(ao, e) / den, s = Cross(ao, d) / den;
                        if (tt >= 0f && s >= -1e-6f && s <= 1f + 1e-6f && tt < t) { t = tt; normal = nrm; }
                    }
                }
            }
            if (p.r > 0f)
            {
                foreach (var c in p.v)
                {
                    Vector2 m = o - c;
                    float bq = Vector2.Dot(m, d), cq = m.sqrMagnitude - p.r * p.r;
                    float disc = bq * bq - cq;
                    if (disc < 0f) continue;
                    float tt = -bq - (float)Math.Sqrt(disc);
                    if (tt >= 0f && tt < t) { t = tt; normal = (o + d * tt - c).normalized; }
                }
            }
            return t != float.MaxValue;
        }

        // For an origin inside the rounded Minkowski piece m: the direction to leave it (outward normal) and the depth.
        public static void Penetration(Piece2D m, out Vector2 normal, out float depth)
        {
            int n = m.v.Length;
            if (n >= 3 && InsidePolygon(m.v, Vector2.zero))
            {
                depth = float.MaxValue; normal = Vector2.up;
                for (int i = 0; i < n; i++)
                {
                    Vector2 a = m.v[i], e = m.v[(i + 1) % n] - a;
                    Vector2 nrm = new Vector2(e.y, -e.x).normalized;
                    float h = Vector2.Dot(nrm, a);
                    if (h < depth) { depth = h; normal = nrm; }
                }
                depth += m.r;
                return;
            }
            float dist = DistToHull(m.v, Vector2.zero, out Vector2 c);
            if (dist > 1e-6f) normal = -c / dist;
            else if (n >= 2) { Vector2 e = m.v[1] - m.v[0]; normal = new Vector2(-e.y, e.x).normalized; }
            else normal = Vector2.up;
            depth = m.r - dist;
        }

        // Extreme points of a piece's core along dir (within tolerance).
        static void SupportRange(Piece2D p, Vector2 dir, Vector2 tangent, out float level, out float tMin, out float tMax)
        {
            level = float.MinValue;
            foreach (var q in p.v) level = Math.Max(level, Vector2.Dot(q, dir));
            tMin = float.MaxValue; tMax = float.MinValue;
            foreach (var q in p.v)
                if (Vector2.Dot(q, dir) >= level - 1e-4f) { float s = Vector2.Dot(q, tangent); tMin = Math.Min(tMin, s); tMax = Math.Max(tMax, s); }
        }

        // Contact point of A (already moved) touching B, where n is B's surface normal pointing towards A.
        public static Vector2 ContactPoint(Piece2D a, Piece2D b, Vector2 n)
        {
            Vector2 tan = new Vector2(-n.y, n.x);
            SupportRange(b, n, tan, out float lb, out float b0, out float b1);
            SupportRange(a, -n, tan, out _, out float a0, out float a1);
            float lo = Math.Max(a0, b0), hi = Math.Min(a1, b1);
            float s = lo <= hi ? (lo + hi) * 0.5f : (a1 < b0 ? (a1 + b0) * 0.5f : (a0 + b1) * 0.5f);
            return n * (lb + b.r) + tan * s;
        }

        // Closest points between two pieces; negative distance when they overlap.
        public static float Distance(Piece2D a, Piece2D b, out Vector2 pa, out Vector2 pb)
        {
            Piece2D m = Minkowski(a, b);
            if (m.v.Length >= 3 && InsidePolygon(m.v, Vector2.zero))
            {
                Penetration(m, out Vector2 n, out float depth);
                pa = DeepestPoint(a, n);
                pb = pa + n * depth;
                return -depth;
            }
            float best = float.MaxValue; pa = a.v[0]; pb = b.v[0];
            for (int pass = 0; pass < 2; pass++)
            {
                Piece2D from = pass == 0 ? a : b, to = pass == 0 ? b : a;
                int n = to.v.Length;
                foreach (var q in from.v)
                    for (int i = 0; i < n; i++)
                    {
                        Vector2 c = ClosestOnSegment(to.v[i], to.v[(i + 1) % n], q);
                        float d = (c - q).sqrMagnitude;
                        if (d < best) { best = d; if (pass == 0) { pa = q; pb = c; } else { pa = c; pb = q; } }
                    }
            }
            float d0 = (float)Math.Sqrt(best);
            Vector2 dir = d0 > 1e-6f ? (pb - pa) / d0 : Vector2.up;
            pa += dir * a.r; pb -= dir * b.r;
            return d0 - a.r - b.r;
        }

        static Vector2 DeepestPoint(Piece2D a, Vector2 n)
        {
            Vector2 best = a.v[0];
            foreach (var q in a.v) if (Vector2.Dot(q, n) < Vector2.Dot(best, n)) best = q;
            return best - n * a.r;
        }

        // Ear clipping of a simple polygon; returns index triples (any winding in, counter-clockwise out).
        public static List<int[]> Triangulate(Vector2[] poly)
        {
            var tris = new List<int[]>();
            int n = poly.Length;
            if (n < 3) return tris;
            float area = 0f;
            for (int i = 0; i < n; i++) area += Cross(poly[i], poly[(i + 1) % n]);
            var idx = new List<int>();
            for (int i = 0; i < n; i++) idx.Add(area >= 0f ? i : n - 1 - i);
            int guard = 0;
            while (idx.Count > 3 && guard++ < n * n)
            {
                bool clipped = false;
                for (int i = 0; i < idx.Count; i++)
                {
                    int i0 = idx[(i + idx.Count - 1) % idx.Count], i1 = idx[i], i2 = idx[(i + 1) % idx.Count];
                    Vector2 a = poly[i0], b = poly[i1], c = poly[i2];
                    float cr = Cross(b - a, c - a);
                    if (cr <= 1e-9f) { if (Math.Abs(cr) <= 1e-9f) { idx.RemoveAt(i); clipped = true; break; } continue; }
                    bool ear = true;
                    foreach (int j in idx)
                    {
                        if (j == i0 || j == i1 || j == i2) continue;
                        Vector2 p = poly[j];
                        if (Cross(b - a, p - a) > 0f && Cross(c - b, p - b) > 0f && Cross(a - c, p - c) > 0f) { ear = false; break; }
                    }
                    if (!ear) continue;
                    tris.Add(new[] { i0, i1, i2 });
                    idx.RemoveAt(i);
                    clipped = true;
                    break;
                }
                if (!clipped) return null; // not a simple polygon
            }
            if (idx.Count == 3) tris.Add(new[] { idx[0], idx[1], idx[2] });
            return tris;
        }
    }
}
