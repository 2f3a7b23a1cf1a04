// What is on screen, as text: the view mode, each visible screen with its visible texts, and the selected item.
using System.Linq;
using System.Text;
using GALDEVIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public static partial class FirstScene
{
    /// <summary>
    /// Screens come in FindObjectsOfType order; each is followed by its own texts indented two
    /// spaces, and the selected item comes last.
    /// </summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        sb.AppendLine("View: " + (GameControl.Instance != null ? GameControl.Instance.ViewMode.ToString() : "none"));
        foreach (var screen in Object.FindObjectsOfType<MonoBehaviour>().Where(m => IsScreen(m) && Visible(m)))
        {
            sb.AppendLine("Screen: " + screen.GetType().Name + " (" + screen.name + ")");
            foreach (var c in screen.GetComponentsInChildren<Component>())
            {
                string text = c is TMP_Text t ? t.text : c is UnityEngine.UI.Text u ? u.text : null;
                // A text is listed only under its nearest enclosing screen, so text inside a
                // nested screen is not printed again under the outer one.
                if (string.IsNullOrEmpty(text) || !Visible(c) || ScreenOf(c) != screen) continue;
                sb.AppendLine("  " + text);
            }
        }
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected != null)
        {
            var label = selected.GetComponentInChildren<TMP_Text>();
            // The label is the first TMP_Text found under the selected object; a missing or empty
            // label leaves just the name.
            sb.AppendLine("Selected: " + selected.name + (label != null && label.text.Length > 0 ? " (" + label.text + ")" : ""));
        }
        return sb.ToString();
    }

    static bool IsScreen(MonoBehaviour m) => m is IScreenControllable || m is GALDEVIO.UI.PreLevel.IPreLevelSubscreen || m.GetType().Name.EndsWith("ScreenController");

    /// <summary>
    /// The search starts at c's own object, so a screen component beside c counts; null when no
    /// screen is above it.
    /// </summary>
    static MonoBehaviour ScreenOf(Component c)
    {
        for (var t = c.transform; t != null; t = t.parent)
            foreach (var m in t.GetComponents<MonoBehaviour>()) if (IsScreen(m)) return m;
        return null;
    }

    // Active, seen through its canvas groups, and (for screens) not in a disabled state.
    static bool Visible(Component c)
    {
        if (c == null || !c.gameObject.activeInHierarchy) return false;
        if (c is IScreenControllable s && s.IsScreenDisabled) return false;
        // A screen's panel animation fades it out in its Disabled-tagged state (the stand-in Animator animates no properties).
        var anim = c is MonoBehaviour m && IsScreen(m) ? c.GetComponent<Animator>() : null;
        // Only a screen with an Animator and a controller is checked: resting in a Disabled-tagged
        // state on layer 0 hides it, while mid-transition it still shows.
        if (anim != null && anim.runtimeAnimatorController != null && anim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") && !anim.IsInTransition(0)) return false;
        float alpha = 1f;
        for (var t = c.transform; t != null; t = t.parent)
        {
            bool stop = false;
            foreach (var g in t.GetComponents<CanvasGroup>())
            {
                if (!g.enabled) continue;
                // Alphas multiply up the parent chain, e.g. groups of 0.5 and 0.5 give 0.25;
                // disabled groups are skipped.
                alpha *= g.alpha;
                stop |= g.ignoreParentGroups;
            }
            // A group with ignoreParentGroups ends the walk after its own object, so groups above
            // it no longer dim it.
            if (stop) break;
        }
        return alpha > 0.001f;
    }
}
