// Stand-in for Unity's UnityEngine.RectTransform (not Unity): a Transform with anchors, pivot and size; rect, anchoredPosition and offsets are computed from the parent's rect and the local position, and a size change keeps the children's anchored positions.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f), m_sizeDelta = new Vector2(100f, 100f);

        RectTransform() { }

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        // A root canvas (screen space) spans the screen.
        Rect ParentRect
        {
            get
            {
                if (parent is RectTransform p) return p.rect;
                return new Rect(0f, 0f, 0f, 0f);
            }
        }
        bool IsScreenCanvas
        {
            get { var c = gameObject != null ? gameObject.GetComponent<Canvas>() : null; return c != null && c.renderMode != RenderMode.WorldSpace && !(parent is RectTransform); }
        }
        Vector2 Size
        {
            get
            {
                if (IsScreenCanvas) return new Vector2(Screen.width, Screen.height) / Mathf.Max(0.0001f, gameObject.GetComponent<Canvas>().scaleFactor);
                var pr = ParentRect;
                return Mul(new Vector2(pr.width, pr.height), m_anchorMax - m_anchorMin) + m_sizeDelta;
            }
        }
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = m_anchorMin + Mul(m_anchorMax - m_anchorMin, m_pivot);
                return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
            }
        }

        public Rect rect { get { var s = Size; return new Rect(-m_pivot.x * s.x, -m_pivot.y * s.y, s.x, s.y); } }

        public Vector2 anchoredPosition
        {
            get { var lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        // Anchors, pivot and size keep this transform's anchored position and its descendants', as in Unity.
        void Keep(System.Action change)
        {
            var kept = new List<KeyValuePair<RectTransform, Vector2>>();
            Collect(this, kept);
            change();
            foreach (var kv in kept) kv.Key.anchoredPosition = kv.Value;
        }
        static void Collect(RectTransform t, List<KeyValuePair<RectTransform, Vector2>> into)
        {
            into.Add(new KeyValuePair<RectTransform, Vector2>(t, t.anchoredPosition));
            for (int i = 0; i < t.childCount; i++) if (t.GetChild(i) is RectTransform c) Collect(c, into);
        }

        public Vector2 anchorMin { get => m_anchorMin; set => Keep(() => m_anchorMin = value); }
        public Vector2 anchorMax { get => m_anchorMax; set => Keep(() => m_anchorMax = value); }
        public Vector2 sizeDelta { get => m_sizeDelta; set => Keep(() => m_sizeDelta = value); }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(m_sizeDelta, m_pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta = m_sizeDelta - offset;
                anchoredPosition += Mul(offset, Vector2.one - m_pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta = m_sizeDelta + offset;
                anchoredPosition += Mul(offset, m_pivot);
            }
        }
    }
}
