using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALMENIA.Presentation.UI
{
    /// <summary>
    /// Builders for the runtime-made uGUI screens (main menu, pause menu, team lobby): labels, buttons, rounded
    /// panels, the backdrop, placement helpers, and the event system and cursor the menus need.
    /// </summary>
    public static class UIKit
    {
        public enum ButtonVariant { Primary, Secondary, Segment }

        /// <summary>Raised on every click of a button that carries <see cref="ButtonFx"/> (all UIKit buttons do).</summary>
        public static Action OnAnyClick { get; set; }

        private static Sprite _backdrop;
        private static Color _backdropTop, _backdropBottom;

        /// <summary>Makes sure the scene has an EventSystem, so buttons and focus work.</summary>
        public static void EnsureEventSystem()
        {
            if (EventSystem.current != null) return;
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
        }

        /// <summary>Unlocks and shows the mouse cursor (menus are used with the pointer).</summary>
        public static void EnsureCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>Gives keyboard/pad focus to the selectable (no-op for null).</summary>
        public static void Focus(Selectable selectable)
        {
            if (selectable == null) return;
            EnsureEventSystem();
            selectable.Select();
        }

        public static TextMeshProUGUI Label(string name, Transform parent, string text, float size, Color? color = null,
                                            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.Center)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var label = go.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = size;
            label.color = color ?? UITheme.TextPrimary;
            label.fontStyle = style;
            label.alignment = align;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>
        /// A rounded button with a centred label. Primary is the filled call to action, Secondary a dark panel
        /// button, Segment one cell of a segmented control (its fill is set by the caller's highlight).
        /// </summary>
        public static Button Button(string name, Transform parent, string label, ButtonVariant variant, float fontSize)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(320f, 88f);

            var img = go.GetComponent<Image>();
            img.sprite = UISprites.Rounded(variant == ButtonVariant.Segment ? 16 : 24);
            img.type = Image.Type.Sliced;
            img.color = variant == ButtonVariant.Primary ? UITheme.Primary
                      : variant == ButtonVariant.Secondary ? UITheme.Panel(0.9f)
                      : UITheme.BtnUnselectedFill;

            var button = go.GetComponent<Button>();
            button.targetGraphic = img;
            go.AddComponent<ButtonFx>();

            var text = Label("Label", go.transform, label, fontSize,
                variant == ButtonVariant.Primary ? UITheme.TextOnLight : UITheme.TextPrimary, FontStyles.Bold);
            Stretch(text.rectTransform, 6f);
            return button;
        }

        /// <summary>A rounded panel; with <paramref name="ring"/> it gets an "Outline" child drawn as a thin ring.</summary>
        public static Image RoundedPanel(string name, Transform parent, Color color, int radius, bool ring = false)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            var img = go.GetComponent<Image>();
            img.sprite = UISprites.Rounded(radius);
            img.type = Image.Type.Sliced;
            img.color = color;

            if (ring)
            {
                var outline = new GameObject("Outline", typeof(RectTransform), typeof(Image));
                outline.transform.SetParent(go.transform, false);
                Stretch((RectTransform)outline.transform);
                var o = outline.GetComponent<Image>();
                o.sprite = UISprites.RoundedRing(radius);
                o.type = Image.Type.Sliced;
                o.color = UITheme.Outline;
                o.raycastTarget = false;
            }
            return img;
        }

        /// <summary>A full-screen vertical gradient from <paramref name="top"/> to <paramref name="bottom"/>.</summary>
        public static Image Backdrop(string name, Transform parent, Color top, Color bottom)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            Stretch((RectTransform)go.transform);
            var img = go.GetComponent<Image>();
            img.sprite = Gradient(top, bottom);
            img.type = Image.Type.Simple;
            img.color = Color.white;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>Centres the rect on <paramref name="anchor"/> (a point of the parent), sized and nudged by offset.</summary>
        public static void Place(RectTransform rt, Vector2 anchor, Vector2 size, Vector2 offset = default)
        {
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = offset;
        }

        /// <summary>Fills the parent, leaving <paramref name="inset"/> on every side.</summary>
        public static void Stretch(RectTransform rt, float inset = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(inset, inset);
            rt.offsetMax = new Vector2(-inset, -inset);
        }

        private static Sprite Gradient(Color top, Color bottom)
        {
            if (_backdrop != null && _backdropTop == top && _backdropBottom == bottom) return _backdrop;
            const int h = 64;
            var px = new Color32[h];
            for (int y = 0; y < h; y++) px[y] = Color.Lerp(bottom, top, y / (h - 1f));
            var tex = new Texture2D(1, h, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels32(px);
            tex.Apply();
            _backdropTop = top;
            _backdropBottom = bottom;
            _backdrop = Sprite.Create(tex, new Rect(0, 0, 1, h), new Vector2(0.5f, 0.5f), 100f);
            return _backdrop;
        }

        /// <summary>
        /// Click feedback for a button on the same object: raises <see cref="OnAnyClick"/> and gives the button a
        /// short press punch (scale dips to 0.94 and springs back over 0.15 s of real time).
        /// </summary>
        public sealed class ButtonFx : MonoBehaviour
        {
            private float _punch;

            private void Awake()
            {
                var button = GetComponent<Button>();
                if (button != null) button.onClick.AddListener(OnClick);
            }

            private void OnClick()
            {
                OnAnyClick?.Invoke();
                _punch = 1f;
            }

            private void Update()
            {
                if (_punch <= 0f) return;
                _punch = Mathf.Max(0f, _punch - Time.unscaledDeltaTime / 0.15f);
                float s = 1f - 0.06f * _punch;
                transform.localScale = new Vector3(s, s, 1f);
            }
        }
    }
}
