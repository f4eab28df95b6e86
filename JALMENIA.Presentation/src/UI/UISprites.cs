using System.Collections.Generic;
using UnityEngine;

namespace JALMENIA.Presentation.UI
{
    /// <summary>
    /// Sprites made in code (no art assets): white shapes with anti-aliased edges, tinted by the Image colour.
    /// Each is built once and cached.
    /// </summary>
    public static class UISprites
    {
        private static readonly Dictionary<int, Sprite> _rounded = new Dictionary<int, Sprite>();
        private static readonly Dictionary<int, Sprite> _roundedLeft = new Dictionary<int, Sprite>();
        private static readonly Dictionary<int, Sprite> _roundedRight = new Dictionary<int, Sprite>();
        private static readonly Dictionary<int, Sprite> _rings = new Dictionary<int, Sprite>();
        private static Sprite _circle;
        private static Sprite _droplet;

        /// <summary>A rounded rectangle for 9-slicing: corners of the given radius, the border equal to it.</summary>
        public static Sprite Rounded(int radius)
        {
            return Cached(_rounded, radius, r => RoundedSprite(r, true, true, 0));
        }

        /// <summary>A rectangle rounded on one side only (left or right), for chips that sit against a neighbour.</summary>
        public static Sprite RoundedSide(int radius, bool leftRounded)
        {
            return Cached(leftRounded ? _roundedLeft : _roundedRight, radius, r => RoundedSprite(r, leftRounded, !leftRounded, 0));
        }

        /// <summary>The outline of <see cref="Rounded"/>: a 3 px ring, 9-sliced the same way.</summary>
        internal static Sprite RoundedRing(int radius)
        {
            return Cached(_rings, radius, r => RoundedSprite(r, true, true, 3));
        }

        /// <summary>A filled disc.</summary>
        public static Sprite Circle()
        {
            if (_circle != null) return _circle;
            const int s = 64;
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float d = Mathf.Sqrt(Sq(x + 0.5f - s / 2f) + Sq(y + 0.5f - s / 2f));
                    px[y * s + x] = White(Mathf.Clamp01(s / 2f - d));
                }
            _circle = Make(px, s, s, Vector4.zero);
            return _circle;
        }

        /// <summary>A water drop: a round bottom tapering to a point at the top.</summary>
        public static Sprite Droplet()
        {
            if (_droplet != null) return _droplet;
            const int s = 64;
            const float r = 20f, cx = 32f, cy = 24f, tipY = 62f;
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float fx = x + 0.5f, fy = y + 0.5f;
                    // Inside the disc, or inside the cone from the disc's widest row up to the tip.
                    float disc = r - Mathf.Sqrt(Sq(fx - cx) + Sq(fy - cy));
                    float cone = -1f;
                    if (fy >= cy && fy <= tipY)
                    {
                        float half = r * (tipY - fy) / (tipY - cy);
                        cone = half - Mathf.Abs(fx - cx);
                    }
                    px[y * s + x] = White(Mathf.Clamp01(Mathf.Max(disc, cone)));
                }
            _droplet = Make(px, s, s, Vector4.zero);
            return _droplet;
        }

        private static Sprite Cached(Dictionary<int, Sprite> cache, int radius, System.Func<int, Sprite> build)
        {
            radius = Mathf.Max(1, radius);
            if (!cache.TryGetValue(radius, out Sprite sprite) || sprite == null)
            {
                sprite = build(radius);
                cache[radius] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// A (2r+2)-square texture whose corners on the rounded sides are quarter circles of radius r (square on
        /// the others). ring &gt; 0 keeps only a band that wide inside the edge.
        /// </summary>
        private static Sprite RoundedSprite(int r, bool roundLeft, bool roundRight, int ring)
        {
            int s = 2 * r + 2;
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float fx = x + 0.5f, fy = y + 0.5f;
                    bool left = fx < s / 2f;
                    bool round = left ? roundLeft : roundRight;
                    // Distance inside the shape's edge (positive inside).
                    float inside;
                    float ccx = left ? r : s - r, ccy = fy < s / 2f ? r : s - r;
                    bool inCorner = round && (left ? fx < ccx : fx > ccx) && (fy < s / 2f ? fy < ccy : fy > ccy);
                    if (inCorner) inside = r - Mathf.Sqrt(Sq(fx - ccx) + Sq(fy - ccy));
                    else inside = Mathf.Min(Mathf.Min(fx, s - fx), Mathf.Min(fy, s - fy));
                    float a = Mathf.Clamp01(inside);
                    if (ring > 0) a *= Mathf.Clamp01(ring - inside + 1f);
                    px[y * s + x] = White(a);
                }
            return Make(px, s, s, new Vector4(r, r, r, r));
        }

        private static Sprite Make(Color32[] px, int w, int h, Vector4 border)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.SetPixels32(px);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
        }

        private static Color32 White(float alpha)
        {
            return new Color32(255, 255, 255, (byte)(Mathf.Clamp01(alpha) * 255f));
        }

        private static float Sq(float v)
        {
            return v * v;
        }
    }
}
