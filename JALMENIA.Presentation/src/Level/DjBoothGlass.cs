/*
 * Turns a set of panel renderers into tinted, see-through glass and can lean each panel. Each
 * PanelEntry pairs a renderer with a tilt and a cyan-to-pink blend value. Configure stores the
 * array and bakes the tilts onto the panels' transforms. ApplyMaterials runs at Awake and can also
 * be called later; it tries to give each non-null renderer its own new material. Material setup
 * uses the URP Lit shader when a render pipeline asset is active, falls back to the built-in
 * Standard shader, and switches either one to alpha-blended transparency.
 */
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Futuristic glass skin for the little DJ-booth platform.
    ///
    /// Attach to the glass shell root (the parent of all panel MeshRenderers).
    /// Call Configure(entries) from SetupLevel right after the shell is built.
    ///
    /// At Awake it replaces each panel's material with a semi-transparent URP
    /// Lit instance showing a subtle cyan / pink tint gradient across the shell,
    /// amplifying the futuristic penthouse vibe.
    /// </summary>
    public sealed class DjBoothGlass : MonoBehaviour
    {
        [Header("Glass appearance")]
        [SerializeField] private float alpha = 0.08f;

        [SerializeField] private Color baseGlass = new Color(0.92f, 0.96f, 1f, 1f);
        [SerializeField] private Color edgeCyan = new Color(0.70f, 0.92f, 1f, 1f);
        [SerializeField] private Color edgePink = new Color(0.92f, 0.85f, 0.95f, 1f);

        /// <summary>
        /// Weight of the per-panel edge tint over baseGlass in ApplyGlassMaterial: 0 leaves plain
        /// baseGlass, and 0.5 is the highest value the inspector allows.
        /// </summary>
        [SerializeField, Range(0f, 0.5f)] private float tintStrength = 0.04f;
        [SerializeField] private float smoothness = 0.92f;
        [SerializeField] private float metallic = 0.02f;

        /// <summary>
        /// Filled in from the inspector or replaced by Configure; a null array makes both BakeTilts
        /// and ApplyMaterials do nothing.
        /// </summary>
        [SerializeField] private PanelEntry[] panels;

        [System.Serializable]
        public struct PanelEntry
        {
            public MeshRenderer renderer;

            /// <summary>
            /// BakeTilts skips a panel when this value is 0.01 degrees or less in magnitude, so
            /// zero-tilt panels keep their rotation untouched.
            /// </summary>
            [Tooltip("Additional X-rotation applied to this panel's local transform (degrees). " +
                     "Positive = leans outward / forward — creates the futuristic penthouse tilt.")]
            [Range(-25f, 25f)] public float tiltAngleDeg;

            [Tooltip("0 = pure cyan edge tint, 1 = pure pink edge tint. " +
                     "Intermediate values produce a gradient between the two.")]
            [Range(0f, 1f)] public float cyanPinkBlend;
        }

        /// <summary>
        /// Property IDs are resolved once for the type, so the per-panel SetColor and SetFloat
        /// calls skip string lookups; the Standard fallback uses string names because it checks
        /// HasProperty first.
        /// </summary>
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        private static readonly int SmoothnessId = Shader.PropertyToID("_Smoothness");
        private static readonly int MetallicId = Shader.PropertyToID("_Metallic");
        private static readonly int SurfaceId = Shader.PropertyToID("_Surface");
        private static readonly int BlendId = Shader.PropertyToID("_Blend");
        private static readonly int SrcBlendId = Shader.PropertyToID("_SrcBlend");
        private static readonly int DstBlendId = Shader.PropertyToID("_DstBlend");
        private static readonly int ZWriteId = Shader.PropertyToID("_ZWrite");
        private static readonly int AlphaClipId = Shader.PropertyToID("_AlphaClip");

        private void Awake()
        {
            ApplyMaterials();
        }

        /// <summary>Full re-configure used by SetupLevel after the shell is built.</summary>
        public void Configure(PanelEntry[] entries)
        {
            // Replaces the previous array but does not rebuild materials; those come from Awake or
            // from a separate ApplyMaterials call.
            panels = entries;
            BakeTilts();
        }

        private void BakeTilts()
        {
            if (panels == null) { return; }
            for (int i = 0; i < panels.Length; i++)
            {
                PanelEntry entry = panels[i];
                if (entry.renderer == null) { continue; }
                if (Mathf.Abs(entry.tiltAngleDeg) <= 0.01f) { continue; }

                // Adds to the current local x angle instead of setting it, e.g. a panel built at x
                // = 10 with a tilt of 5 ends at 15.
                Vector3 euler = entry.renderer.transform.localEulerAngles;
                euler.x += entry.tiltAngleDeg;
                entry.renderer.transform.localEulerAngles = euler;
            }
        }

        public void ApplyMaterials()
        {
            if (panels == null) { return; }

            for (int i = 0; i < panels.Length; i++)
            {
                PanelEntry entry = panels[i];
                if (entry.renderer == null) { continue; }
                ApplyGlassMaterial(entry);
            }
        }

        private void ApplyGlassMaterial(PanelEntry entry)
        {
            // Example with the defaults and a blend of 0.5: panelTint is the cyan/pink midpoint
            // (0.81, 0.885, 0.975), and at a tintStrength of 0.04 the final color is about (0.916,
            // 0.957, 0.999) with alpha 0.08, so the tint only nudges the near-white base.
            Color panelTint = Color.Lerp(edgeCyan, edgePink, entry.cyanPinkBlend);
            Color finalColor = Color.Lerp(baseGlass, panelTint, tintStrength);
            finalColor.a = alpha;

            // Any active scriptable pipeline asset counts here; URP Lit is then looked up by name,
            // and if it is not found the code falls through to Standard.
            bool isUrp = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline != null;
            if (isUrp)
            {
                Shader urpLit = Shader.Find("Universal Render Pipeline/Lit");
                if (urpLit != null)
                {
                    Material mat = new Material(urpLit) { name = "M_DjBoothGlass_Runtime" };
                    mat.SetColor(BaseColorId, finalColor);
                    mat.SetFloat(SmoothnessId, smoothness);
                    mat.SetFloat(MetallicId, metallic);
                    ConfigureUrpTransparency(mat);
                    // Assigning renderer.material gives each panel its own material, so panels can
                    // carry different tints.
                    entry.renderer.material = mat;
                    return;
                }
            }

            Shader fallback = Shader.Find("Standard");
            // When neither shader is available, the renderer keeps whatever material it already
            // had.
            if (fallback == null) { return; }
            Material standardMat = new Material(fallback) { name = "M_DjBoothGlass_Runtime" };
            if (standardMat.HasProperty("_Color")) { standardMat.SetColor("_Color", finalColor); }
            if (standardMat.HasProperty("_Glossiness")) { standardMat.SetFloat("_Glossiness", smoothness); }
            if (standardMat.HasProperty("_Metallic")) { standardMat.SetFloat("_Metallic", metallic); }
            ConfigureStandardTransparency(standardMat);
            entry.renderer.material = standardMat;
        }

        private static void ConfigureUrpTransparency(Material mat)
        {
            // 1 selects the transparent surface, matching the _SURFACE_TYPE_TRANSPARENT keyword
            // enabled below; the keywords are toggled alongside the floats because a material
            // built in code gets no inspector pass to derive them.
            mat.SetFloat(SurfaceId, 1f);
            mat.SetFloat(BlendId, 0f);
            mat.SetFloat(SrcBlendId, (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mat.SetFloat(DstBlendId, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // With depth writes off, the glass does not depth-reject things drawn after it, and
            // the Transparent queue draws it after opaque geometry.
            mat.SetFloat(ZWriteId, 0f);
            mat.SetFloat(AlphaClipId, 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            mat.SetOverrideTag("RenderType", "Transparent");
        }

        private static void ConfigureStandardTransparency(Material mat)
        {
            if (mat.HasProperty("_Mode")) { mat.SetFloat("_Mode", 3f); }
            // Standard gets premultiplied blending (One, OneMinusSrcAlpha with
            // _ALPHAPREMULTIPLY_ON), unlike the straight SrcAlpha blend set up for URP above.
            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            mat.SetInt("_ZWrite", 0);
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.DisableKeyword("_ALPHABLEND_ON");
            mat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
            mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }
    }
}
