/*
 * Shows a pulsing, tinted target marker lying flat on whatever surface a caller points at. Awake
 * builds a one-unit quad child with a texture drawn in code and a material of its own, then hides
 * it. Show places, orients and scales the object and turns the renderer on, and Hide turns it off.
 * Update re-tints the material every frame, but only while the marker is visible. The caller
 * supplies position, normal, colour and size; the component never picks a target itself.
 */
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// Hedeflenen yüzeyde gösterilen nişangâh. Renk çağıran tarafından verilir.
    /// Tek-material yüzen quad; primitive mesh varlık gerektirmez.
    [DisallowMultipleComponent]
    public sealed class AimReticle : MonoBehaviour
    {
        private Transform _quad;
        private MeshRenderer _renderer;
        /// <summary>
        /// Created per instance and used only by this renderer, so SetColor in Update tints this
        /// reticle alone.
        /// </summary>
        private Material _material;
        private Color _tint = Color.white;
        private bool _visible;
        private float _pulse;

        /// <summary>
        /// Cached property id so Update avoids a string lookup every frame.
        /// </summary>
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private void Awake()
        {
            BuildVisual();
            Hide();
        }

        private void BuildVisual()
        {
            var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
            q.name = "ReticleQuad";
            var col = q.GetComponent<Collider>();
            // Removing the collider keeps the marker from blocking raycasts or colliding with
            // anything.
            if (col != null) Destroy(col);
            _quad = q.transform;
            _quad.SetParent(transform, false);
            _quad.localRotation = Quaternion.Euler(90f, 0f, 0f);   // yere (normale) oturt
            // A primitive quad is one unit wide, so with this unit scale and no scaled parent, the
            // diameter passed to Show becomes the marker's width in world units.
            _quad.localScale = Vector3.one;
            _renderer = q.GetComponent<MeshRenderer>();

            var shader = Shader.Find("Sprites/Default") ?? Shader.Find("Legacy Shaders/Transparent/Diffuse");
            _material = new Material(shader) { name = "M_AimReticle" };
            _material.mainTexture = BuildTargetTexture();
            _renderer.sharedMaterial = _material;
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _renderer.receiveShadows = false;
        }

        /// positionu yüzeyden normale doğru bir tık ayırır (z-fight yok); scale = çap (metre).
        public void Show(Vector3 worldPos, Vector3 surfaceNormal, Color tint, float diameter)
        {
            // A near-zero normal cannot be normalized or rotated onto, so it falls back to world
            // up.
            if (surfaceNormal.sqrMagnitude < 0.0001f) surfaceNormal = Vector3.up;
            transform.position = worldPos + surfaceNormal.normalized * 0.03f;
            // The quad's visible face points along this object's local up, so rotating up onto the
            // normal lays the marker flat on the surface.
            transform.rotation = Quaternion.FromToRotation(Vector3.up, surfaceNormal);
            transform.localScale = Vector3.one * diameter;
            _tint = tint;
            _visible = true;
            if (!_renderer.enabled) _renderer.enabled = true;
        }

        public void Hide()
        {
            _visible = false;
            // Guards against a renderer that was never built.
            if (_renderer != null) _renderer.enabled = false;
        }

        private void Update()
        {
            // Skipping while hidden avoids needless material writes.
            if (!_visible || _material == null) return;
            // Nabız = alfa hafifçe salınır, hafif parlama hissi.
            _pulse = Mathf.Sin(Time.unscaledTime * 5f) * 0.5f + 0.5f;
            var c = _tint;
            // The caller's alpha is replaced. For example, pulse 0.5 gives alpha 0.91, and the
            // range is 0.82 to 1.
            c.a = Mathf.Lerp(0.82f, 1f, _pulse);
            _material.SetColor(ColorId, c);
        }

        /// Radyal-mesafe geometrisi: beyaz dolu disk (0.62'den 0.74'e söner), çevresinde
        /// koyu halo [0.66..0.90], 0.94'ün dışı kırpılır (kare quad).
        private static Texture2D BuildTargetTexture()
        {
            const int size = 128;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, true);
            // Clamp stops edge pixels from sampling the opposite side of the texture.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 2;

            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                // Pixel centres are measured from the texture centre, and r is scaled so 1.0
                // reaches the middle of an edge. Corners reach about 1.41, which the 0.94 cut
                // clears.
                float dx = x + 0.5f - size * 0.5f;
                float dy = y + 0.5f - size * 0.5f;
                float r = Mathf.Sqrt(dx * dx + dy * dy) / (size * 0.5f);
                float discAlpha = 1f - Mathf.SmoothStep(0.62f, 0.74f, r);
                float haloAlpha = Mathf.SmoothStep(0.66f, 0.76f, r) - Mathf.SmoothStep(0.80f, 0.90f, r);
                byte a, rgb;
                // At r=0.3 the disc wins (1 against 0), giving opaque white. At r=0.78 the disc is
                // 0 and the halo is 1, giving black at alpha 200. Where the two overlap, the
                // larger value picks the colour.
                if (discAlpha >= haloAlpha) { rgb = 255; a = (byte)(Mathf.Clamp01(discAlpha) * 255f); }
                else { rgb = 0; a = (byte)(Mathf.Clamp01(haloAlpha) * 200f); }
                if (r > 0.94f) a = 0;
                pixels[y * size + x] = new Color32(rgb, rgb, rgb, a);
            }
            tex.SetPixels32(pixels);
            // Apply(true) rebuilds the mip chain that the trilinear filter samples from.
            tex.Apply(true);
            return tex;
        }
    }
}
