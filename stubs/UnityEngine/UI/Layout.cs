// Stand-in for Unity's UnityEngine.UI ILayoutElement, LayoutElement and LayoutUtility (not Unity): LayoutUtility reads the preferred sizes the layout elements on the object report (highest layoutPriority wins), else 0.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only min and preferred sizes and priority; Unity's interface also has flexible sizes and the
    /// CalculateLayoutInput methods.
    /// </summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        int layoutPriority { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public int layoutPriority { get; set; } = 1;
    }

    public static class LayoutUtility
    {
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            float best = defaultValue;
            int prio = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                if (c is LayoutElement le && le.ignoreLayout) continue;
                float v = property(e);
                if (v < 0f) continue;
                if (e.layoutPriority > prio) { prio = e.layoutPriority; best = v; }
                else if (e.layoutPriority == prio && v > best) best = v;
            }
            return best;
        }
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
    }
}
