// Stand-in for Ferr2D's Ferr2D_Path and Ferr2DT_PathTerrain (not Ferr2D): the path keeps its vertices and computes normals; the
// terrain splits the path into top/left/right/bottom runs by edge normal and returns the enabled runs, pushed out by surfaceOffset,
// as collider vertices. No mesh is built.
using System.Collections.Generic;
using UnityEngine;

public class Ferr2D_Path : MonoBehaviour
{
    public bool closed;
    public List<Vector2> pathVerts = new List<Vector2>();

    // Rebuilds the terrains that use this path.
    public void UpdateDependants(bool aSkipPrefabs)
    {
        foreach (Ferr2DT_PathTerrain t in GetComponents<Ferr2DT_PathTerrain>()) t.Build(true);
    }

    // Left-hand normal of the segment a->b (up for a path running left to right).
    internal static Vector2 SegmentNormal(Vector2 a, Vector2 b)
    {
        Vector2 d = b - a;
        float m = Mathf.Sqrt(d.x * d.x + d.y * d.y);
        return m > 0f ? new Vector2(-d.y / m, d.x / m) : Vector2.zero;
    }

    // Normal at vertex i: the normalized average of the normals of the segments that meet there.
    public static Vector2 GetNormal(List<Vector2> aSegment, int i, bool aClosed)
    {
        int n = aSegment.Count;
        if (n < 2) return Vector2.up;
        Vector2 sum = Vector2.zero;
        if (i > 0 || aClosed) sum += SegmentNormal(aSegment[(i - 1 + n) % n], aSegment[i]);
        if (i < n - 1 || aClosed) sum += SegmentNormal(aSegment[i], aSegment[(i + 1) % n]);
        float m = Mathf.Sqrt(sum.x * sum.x + sum.y * sum.y);
        return m > 0f ? new Vector2(sum.x / m, sum.y / m) : SegmentNormal(aSegment[i > 0 ? i - 1 : 0], aSegment[i > 0 ? i : 1]);
    }
}

public class Ferr2DT_PathTerrain : MonoBehaviour
{
    public bool collidersTop = true, collidersLeft = true, collidersRight = true, collidersBottom = true;
    // Offsets along the surface normal, by direction: top, left, right, bottom.
    public float[] surfaceOffset = new float[] { 0f, 0f, 0f, 0f };
    public Vector2 uvOffset;

    // Nothing is meshed; kept for callers that rebuild after a change.
    public void Build(bool aFullBuild) { }

    // 0 top, 1 left, 2 right, 3 bottom, chosen by the edge's normal.
    static int Direction(Vector2 normal)
    {
        if (normal.y >= Mathf.Abs(normal.x)) return 0;
        if (-normal.y >= Mathf.Abs(normal.x)) return 3;
        return normal.x < 0f ? 1 : 2;
    }

    bool Enabled(int dir) { return dir == 0 ? collidersTop : dir == 1 ? collidersLeft : dir == 2 ? collidersRight : collidersBottom; }

    public List<List<Vector2>> GetColliderVerts()
    {
        var result = new List<List<Vector2>>();
        Ferr2D_Path path = GetComponent<Ferr2D_Path>();
        if (path == null || path.pathVerts.Count < 2) return result;
        List<Vector2> v = path.pathVerts;
        int n = v.Count, edges = path.closed ? n : n - 1;
        var use = new bool[edges];
        var off = new Vector2[edges];
        for (int e = 0; e < edges; e++)
        {
            Vector2 nrm = Ferr2D_Path.SegmentNormal(v[e], v[(e + 1) % n]);
            int dir = Direction(nrm);
            use[e] = Enabled(dir);
            float o = surfaceOffset != null && surfaceOffset.Length > dir ? surfaceOffset[dir] : 0f;
            off[e] = new Vector2(nrm.x * o, nrm.y * o);
        }
        // On a closed path, start at an unused edge so a run is not split across the wrap.
        int start = 0;
        if (path.closed)
        {
            start = System.Array.IndexOf(use, false);
            if (start < 0)
            {
                var ring = new List<Vector2>();
                for (int i = 0; i < n; i++) ring.Add(v[i] + (off[(i - 1 + edges) % edges] + off[i]) * .5f);
                result.Add(ring);
                return result;
            }
        }
        List<Vector2> run = null;
        for (int k = 0; k < edges; k++)
        {
            int e = (start + k) % edges;
            if (!use[e]) { run = null; continue; }
            int a = e, b = (e + 1) % n;
            if (run == null)
            {
                run = new List<Vector2> { v[a] + off[e] };
                result.Add(run);
            }
            else
            {
                run[run.Count - 1] = v[a] + (off[(e - 1 + edges) % edges] + off[e]) * .5f;
            }
            run.Add(v[b] + off[e]);
        }
        return result;
    }
}
