/*
 * Dresses the character's Visuals hierarchy from selection data. Apply multiplies a tint into
 * every tintable mesh and adds or removes a fixed primitive "variant" outfit. ApplyCosmetics
 * rebuilds a container of primitive glasses and a hat, and doing so discards any variant outfit.
 * Both entry points first call EnsureRefs, which locates Visuals and caches the tintable renderers
 * with their original colours. The applied ids start at int.MinValue, so the first call never
 * matches and is never skipped.
 */
using System.Collections.Generic;
using JALMENIA.Core.Characters;
using UnityEngine;

namespace JALMENIA.Presentation.Character
{
    [DisallowMultipleComponent]
    public sealed class CharacterAppearance : MonoBehaviour
    {
        private const string VisualsName = "Visuals";
        private const string VariantContainerName = "VariantLook";
        private const string CosmeticsContainerName = "Cosmetics";

        private readonly List<MeshRenderer> _tintRenderers = new List<MeshRenderer>();
        /// <summary>
        /// Parallel to _tintRenderers, index for index. Holds each renderer's colour as first read,
        /// so repeated tints multiply the original rather than compounding.
        /// </summary>
        private readonly List<Color> _tintOrig = new List<Color>();
        private Transform _visuals;
        private MeshRenderer _bodyRenderer;
        private GameObject _variantContainer;
        private GameObject _cosmeticsContainer;
        private int _appliedId = int.MinValue;
        private int _appliedHatId = int.MinValue;
        private int _appliedGlassesId = int.MinValue;

        public void Apply(CharacterOption option)
        {
            EnsureRefs();
            if (_visuals == null) return;
            var tint = new Color(option.TintR, option.TintG, option.TintB);
            for (int i = 0; i < _tintRenderers.Count; i++)
                ApplyTint(_tintRenderers[i], _tintOrig[i] * tint);
            if (option.IsVariant) BuildVariantLook(); else RemoveVariantLook();
            _appliedId = option.Id;
        }

        public int AppliedId => _appliedId;

        private void EnsureRefs()
        {
            // Lookups run once. Once Visuals is found, later calls reuse the cached lists and
            // never rescan.
            if (_visuals != null) return;
            _visuals = transform.Find(VisualsName);
            if (_visuals == null)
            {
                // Falls back to a search of the whole hierarchy, inactive children included, when
                // Visuals is not a direct child.
                foreach (var t in GetComponentsInChildren<Transform>(true))
                    if (t.name == VisualsName) { _visuals = t; break; }
            }
            if (_visuals == null) return;
            _tintRenderers.Clear();
            _tintOrig.Clear();
            foreach (var r in _visuals.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (r == null) continue;
                var n = r.gameObject.name;
                // Tintable parts are chosen by object name: Body, Head, Cap, or any name starting
                // with "Tint".
                if (n == "Body" || n == "Head" || n == "Cap" || n.StartsWith("Tint"))
                {
                    _tintRenderers.Add(r);
                    _tintOrig.Add(ReadColor(r));
                    if (n == "Body") _bodyRenderer = r;
                }
            }
            // MakeMat borrows this renderer's shader, so any tinted part stands in when there is
            // no Body.
            if (_bodyRenderer == null && _tintRenderers.Count > 0) _bodyRenderer = _tintRenderers[0];
        }

        private static Color ReadColor(MeshRenderer r)
        {
            // Reads from sharedMaterial so the captured colour is the asset's colour and not a
            // tinted instance. It falls back to white when neither colour property exists.
            if (r == null || r.sharedMaterial == null) return Color.white;
            var m = r.sharedMaterial;
            if (m.HasProperty("_Color")) return m.GetColor("_Color");
            if (m.HasProperty("_BaseColor")) return m.GetColor("_BaseColor");
            return Color.white;
        }

        private void ApplyTint(MeshRenderer r, Color color)
        {
            if (r == null) return;
            // Renderer.material gives this renderer its own material instance, so tinting one
            // character leaves the shared asset untouched.
            var m = r.material;
            if (m == null) return;
            if (m.HasProperty("_Color")) m.SetColor("_Color", color);
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.white);
            m.mainTexture = null;
        }

        private void BuildVariantLook()
        {
            // Built at most once. Repeated Apply calls with a variant option keep the existing
            // pieces.
            if (_variantContainer != null) return;
            _variantContainer = new GameObject(VariantContainerName);
            var ct = _variantContainer.transform;
            ct.SetParent(_visuals, false);
            ct.localPosition = Vector3.zero;
            ct.localRotation = Quaternion.identity;
            ct.localScale = Vector3.one;

            var dark    = MakeMat(new Color(0.08f, 0.10f, 0.14f));
            var gold    = MakeMat(new Color(0.85f, 0.78f, 0.30f));
            var jacket  = MakeMat(new Color(0.16f, 0.14f, 0.26f));
            var pink    = MakeMat(new Color(0.86f, 0.40f, 0.52f));

            AddPiece(ct, PrimitiveType.Sphere,   new Vector3(-0.27f, 0.42f, 0.56f), new Vector3(0.22f, 0.24f, 0.06f), dark);
            AddPiece(ct, PrimitiveType.Sphere,   new Vector3( 0.27f, 0.42f, 0.56f), new Vector3(0.22f, 0.24f, 0.06f), dark);
            AddPiece(ct, PrimitiveType.Cube,     new Vector3( 0f,    0.42f, 0.56f), new Vector3(0.18f, 0.05f, 0.05f), gold);
            AddPiece(ct, PrimitiveType.Cylinder, new Vector3(0f,     1.12f, -0.02f), new Vector3(0.98f, 0.04f, 0.98f), jacket);
            AddPiece(ct, PrimitiveType.Cylinder, new Vector3(0f,     1.17f, -0.02f), new Vector3(0.66f, 0.06f, 0.66f), pink);
            AddPiece(ct, PrimitiveType.Cylinder, new Vector3(0f,     1.34f, -0.02f), new Vector3(0.62f, 0.24f, 0.62f), jacket);
        }

        private void RemoveVariantLook()
        {
            if (_variantContainer == null) return;
            // Destroy takes effect at the end of the frame. Clearing the field lets a new
            // container be built straight away.
            Destroy(_variantContainer);
            _variantContainer = null;
        }

        public int AppliedHatId => _appliedHatId;
        public int AppliedGlassesId => _appliedGlassesId;

        public void ApplyCosmetics(CosmeticItem hat, CosmeticItem glasses)
        {
            EnsureRefs();
            if (_visuals == null) return;
            if (_bodyRenderer == null) return;
            // Skips the rebuild when both ids match and the container still exists.
            if (hat.Id == _appliedHatId && glasses.Id == _appliedGlassesId && _cosmeticsContainer != null) return;
            RemoveVariantLook();
            // The previous cosmetics are discarded whole and rebuilt from scratch.
            if (_cosmeticsContainer != null) Destroy(_cosmeticsContainer);
            _cosmeticsContainer = new GameObject(CosmeticsContainerName);
            var ct = _cosmeticsContainer.transform;
            ct.SetParent(_visuals, false);
            ct.localPosition = Vector3.zero;
            ct.localRotation = Quaternion.identity;
            ct.localScale = Vector3.one;
            BuildGlasses(ct, glasses);
            BuildHat(ct, hat);
            _appliedHatId = hat.Id;
            _appliedGlassesId = glasses.Id;
            GetComponent<FirstPersonHeadHider>()?.Refresh();
        }

        private void BuildGlasses(Transform ct, CosmeticItem g)
        {
            if (g.IsNone) return;
            var lensMat = MakeMat(new Color(g.R, g.G, g.B));
            var bridgeMat = MakeMat(new Color(g.R * 0.5f, g.G * 0.5f, g.B * 0.5f));
            // Sunglasses get slightly deeper lenses: 0.075 instead of 0.06.
            float lensDepth = g.Style == CosmeticStyle.GlassesSun ? 0.075f : 0.06f;
            AddPiece(ct, PrimitiveType.Sphere, new Vector3(-0.2f, 0.66f, 0.45f), new Vector3(0.18f, 0.20f, lensDepth), lensMat);
            AddPiece(ct, PrimitiveType.Sphere, new Vector3( 0.2f, 0.66f, 0.45f), new Vector3(0.18f, 0.20f, lensDepth), lensMat);
            AddPiece(ct, PrimitiveType.Cube,   new Vector3(0f,   0.66f, 0.45f), new Vector3(0.16f, 0.05f, 0.05f), bridgeMat);
        }

        private void BuildHat(Transform ct, CosmeticItem h)
        {
            var costMat = MakeMat(new Color(h.R, h.G, h.B));
            // Only the three hat styles build anything. Any other style leaves the hat slot empty,
            // although the unused material is still created.
            switch (h.Style)
            {
                case CosmeticStyle.HatCap:
                    AddPiece(ct, PrimitiveType.Sphere, new Vector3(0f, 1.0f, 0f), new Vector3(0.92f, 0.52f, 0.92f), costMat);
                    AddPiece(ct, PrimitiveType.Cube,   new Vector3(0f, 0.92f, 0.46f), new Vector3(0.78f, 0.06f, 0.48f), costMat);
                    break;
                case CosmeticStyle.HatTopHat:
                {
                    var trim = MakeMat(new Color(h.R * 0.55f, h.G * 0.55f, h.B * 0.55f));
                    AddPiece(ct, PrimitiveType.Cylinder, new Vector3(0f, 1.04f, -0.02f), new Vector3(0.92f, 0.04f, 0.92f), costMat);
                    AddPiece(ct, PrimitiveType.Cylinder, new Vector3(0f, 1.10f, -0.02f), new Vector3(0.60f, 0.06f, 0.60f), trim);
                    AddPiece(ct, PrimitiveType.Cylinder, new Vector3(0f, 1.26f, -0.02f), new Vector3(0.56f, 0.24f, 0.56f), costMat);
                    break;
                }
                case CosmeticStyle.HatCrown:
                    AddPiece(ct, PrimitiveType.Cylinder, new Vector3(0f, 1.02f, 0f), new Vector3(0.78f, 0.12f, 0.78f), costMat);
                    for (int i = 0; i < 5; i++)
                    {
                        // Five points are placed 72° apart on a 0.30 radius ring. For example, i =
                        // 1 gives a ≈ 1.257 rad, so the point is at x ≈ 0.285, z ≈ 0.093.
                        float a = i / 5f * Mathf.PI * 2f;
                        AddPiece(ct, PrimitiveType.Cube,
                            new Vector3(Mathf.Sin(a) * 0.30f, 1.16f, Mathf.Cos(a) * 0.30f),
                            new Vector3(0.11f, 0.18f, 0.11f), costMat);
                    }
                    break;
            }
        }

        private void AddPiece(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Material mat)
        {
            var go = GameObject.CreatePrimitive(type);
            var col = go.GetComponent<Collider>();
            // Primitives come with a collider, which is removed so the decorative pieces take no
            // part in physics.
            if (col != null) Destroy(col);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
        }

        /// <summary>
        /// Each new material uses the body material's shader so the pieces render like the body. It
        /// falls back to the Standard shader when there is no body material.
        /// </summary>
        private Material MakeMat(Color color) =>
            new Material(_bodyRenderer != null && _bodyRenderer.sharedMaterial != null
                ? _bodyRenderer.sharedMaterial.shader
                : Shader.Find("Standard")) { color = color };
    }
}
