// Stand-in for what a person reads off the screen: a text dump of the active screen-space canvases, and a
// click on a button by its label or name (the host's stand-in for the mouse on uGUI).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;

namespace UnityEngine.UI
{
    public static class ScreenText
    {
        private static readonly List<string> s_Gui = new List<string>();
        private static bool s_Capturing;

        /// <summary>
        /// The screen as text: each active screen-space canvas in sorting order ("== name (order) =="), then in
        /// hierarchy order each visible text line and each button as "[label]" ("(disabled)" when it takes no
        /// clicks). Hidden objects, disabled components and anything at zero alpha (its own colour or a
        /// CanvasGroup) are left out. Text drawn by OnGUI follows under "== GUI ==". The rendered view itself is
        /// not drawn: the first line gives the main camera's field of view ("== view (fov 78) ==").
        /// </summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            if (Camera.main != null) sb.Append("== view (fov ").Append(Camera.main.fieldOfView.ToString("0", System.Globalization.CultureInfo.InvariantCulture)).AppendLine(") ==");
            foreach (Canvas canvas in Canvases())
            {
                sb.Append("== ").Append(canvas.name).Append(" (").Append(canvas.sortingOrder).AppendLine(") ==");
                foreach (Item item in Walk(canvas.gameObject, 1f, true, true))
                {
                    if (item.Blocker) continue;
                    if (item.Button == null)
                        foreach (string line in item.Text.Split('\n'))
                        {
                            if (line.Trim().Length > 0) sb.AppendLine(line.TrimEnd());
                        }
                    else
                        sb.Append('[').Append(item.Text.Length > 0 ? item.Text : item.Button.name).Append(']')
                          .AppendLine(item.Clickable ? "" : " (disabled)");
                }
            }
            string gui = CaptureGui();
            if (gui.Length > 0) sb.AppendLine("== GUI ==").Append(gui);
            return sb.ToString();
        }

        /// <summary>
        /// Clicks the top-most visible, clickable button whose label (all of its texts, or any one of them) or
        /// GameObject name matches (ordinal, case ignored), invoking its onClick. A full-screen graphic that takes
        /// raycasts (a dim layer, an overlay) hides the buttons under it. False when none matches.
        /// </summary>
        public static bool Click(string labelOrName)
        {
            if (string.IsNullOrEmpty(labelOrName)) return false;
            string want = labelOrName.Trim();
            foreach (Canvas canvas in Canvases().Reverse())
                foreach (Item item in Walk(canvas.gameObject, 1f, true, true).Reverse())
                {
                    if (item.Blocker) return false;
                    if (item.Button == null || !item.Clickable) continue;
                    if (Same(item.Button.name, want) || Same(item.Text, want) || item.Parts.Any(p => Same(p, want)))
                    {
                        item.Button.onClick.Invoke();
                        return true;
                    }
                }
            return false;
        }

        /// <summary>Where the IMGUI stand-in writes while Dump runs OnGUI.</summary>
        internal static void WriteGui(string text)
        {
            if (s_Capturing && !string.IsNullOrEmpty(text)) s_Gui.Add(text);
        }

        private static string CaptureGui()
        {
            s_Gui.Clear();
            GUIScreen.Clear(); // the player never clears the IMGUI screen otherwise, and it would grow with each dump
            s_Capturing = true;
            try { EngineLoop.Broadcast("OnGUI"); }
            finally { s_Capturing = false; }
            return s_Gui.Count == 0 ? "" : string.Join("\n", s_Gui) + "\n";
        }

        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b, StringComparison.OrdinalIgnoreCase);

        private static IEnumerable<Canvas> Canvases() =>
            Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None)
                .Where(c => c.isActiveAndEnabled && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas)
                .OrderBy(c => c.sortingOrder) // a stable sort: equal orders stay in creation order
                .ToList();

        private sealed class Item
        {
            public string Text = "";
            public List<string> Parts = new List<string>();
            public Button Button;
            public bool Clickable;
            public bool Blocker;
        }

        /// <summary>Visible texts and buttons under <paramref name="go"/>, in hierarchy order.</summary>
        private static IEnumerable<Item> Walk(GameObject go, float alpha, bool interactable, bool raycasts)
        {
            if (!go.activeInHierarchy) yield break;
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled)
            {
                alpha = group.ignoreParentGroups ? group.alpha : alpha * group.alpha;
                interactable = (group.ignoreParentGroups || interactable) && group.interactable;
                raycasts = raycasts && group.blocksRaycasts;
            }
            if (alpha <= 0.01f) yield break;

            var button = go.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                var parts = Texts(go, alpha).ToList();
                yield return new Item
                {
                    Text = string.Join(" ", parts.Select(p => p.Replace('\n', ' '))),
                    Parts = parts,
                    Button = button,
                    Clickable = interactable && raycasts && button.interactable,
                };
                yield break;
            }

            var graphic = go.GetComponent<Graphic>();
            if (raycasts && graphic != null && !(graphic is TMP_Text) && graphic.enabled && graphic.raycastTarget && FullScreen(go.transform))
                yield return new Item { Blocker = true };
            string own = TextOf(go, alpha);
            if (own != null) yield return new Item { Text = own };
            foreach (Transform child in go.transform)
                foreach (Item item in Walk(child.gameObject, alpha, interactable, raycasts))
                    yield return item;
        }

        /// <summary>True when the rect and every rect above it up to the canvas fill their parent.</summary>
        private static bool FullScreen(Transform t)
        {
            for (; t != null && t.GetComponent<Canvas>() == null; t = t.parent)
            {
                if (!(t is RectTransform rt) || rt.anchorMin != Vector2.zero || rt.anchorMax != Vector2.one) return false;
                if (rt.offsetMin.sqrMagnitude > 1f || rt.offsetMax.sqrMagnitude > 1f) return false;
            }
            return t != null;
        }

        private static IEnumerable<string> Texts(GameObject go, float alpha)
        {
            if (!go.activeInHierarchy) yield break;
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled) alpha = group.ignoreParentGroups ? group.alpha : alpha * group.alpha;
            if (alpha <= 0.01f) yield break;
            string own = TextOf(go, alpha);
            if (own != null) yield return own;
            foreach (Transform child in go.transform)
                foreach (string t in Texts(child.gameObject, alpha))
                    yield return t;
        }

        /// <summary>The visible text on this object (TextMeshPro or legacy Text; an input field shows its value or placeholder).</summary>
        private static string TextOf(GameObject go, float alpha)
        {
            string s = null;
            Graphic g = null;
            if (go.GetComponent<TMP_Text>() is TMP_Text tmp) { s = tmp.GetParsedText(); g = tmp; }
            else if (go.GetComponent<Text>() is Text legacy)
            {
                var field = go.GetComponentInParent<InputField>();
                bool isPlaceholder = field != null && ReferenceEquals(field.placeholder, legacy);
                if (isPlaceholder && field.text.Length > 0) return null;
                s = legacy.text; g = legacy;
            }
            if (g == null || !g.enabled || string.IsNullOrEmpty(s) || g.color.a * alpha <= 0.01f) return null;
            return s.Trim().Length == 0 ? null : s;
        }
    }
}
