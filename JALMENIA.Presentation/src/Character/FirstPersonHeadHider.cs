using System.Collections.Generic;
using UnityEngine;

namespace JALMENIA.Presentation.Character
{
    /// <summary>
    /// First-person only: switch the persona's model renderers to shadows-only so the player does
    /// not see the inside of their own mesh. Third person restores the original shadow modes.
    ///
    /// Collects renderers under a "Visuals" or "CharacterModel" root, plus any renderer whose name
    /// matches a head part or that sits under a cosmetic container. Shadows stay.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class FirstPersonHeadHider : MonoBehaviour
    {
        private static readonly HashSet<string> HeadNames = new()
        {
            "Head", "Muzzle", "Nose", "EyeL", "EyeR", "PupilL", "PupilR", "CheekL", "CheekR",
        };

        private static readonly string[] HeadPrefixes =
        {
            "Tint_Ear", "EarIn", "Glasses_", "Hat_",
        };

        private static readonly string[] CosmeticContainers =
        {
            "Cosmetics", "VariantLook",
        };

        private readonly List<Renderer> _heads = new();
        private readonly List<UnityEngine.Rendering.ShadowCastingMode> _origShadow = new();
        private bool               _collected;
        private bool               _hidden;

        private void Awake() => Refresh();

        public void Refresh()
        {
            _heads.Clear();
            _origShadow.Clear();
            // Marked collected even when nothing matches; an empty list still triggers a
            // re-collect in SetRenderHidden.
            _collected = true;

            var renderers = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                if (r == null) continue;
                if (r is ParticleSystemRenderer) continue;
                // A renderer counts if any ancestor, or itself, is named Visuals or
                // CharacterModel, or if it matches a head-part rule.
                if (!(IsUnderModel(r.transform) || IsHeadPart(r.transform))) continue;
                _heads.Add(r);
            }

            // Shadow modes are recorded at collect time, so Refresh while hidden would record
            // ShadowsOnly as the original.
            for (int i = 0; i < _heads.Count; i++)
                _origShadow.Add(_heads[i] != null ? _heads[i].shadowCastingMode
                    : UnityEngine.Rendering.ShadowCastingMode.On);
        }

        private static bool IsUnderModel(Transform t)
        {
            for (var p = t; p != null; p = p.parent)
            {
                var n = p.name;
                // Names are compared exactly and case-sensitively.
                if (n == "Visuals" || n == "CharacterModel")
                    return true;
            }
            return false;
        }

        private static bool IsHeadPart(Transform t)
        {
            var n = t.name;
            if (HeadNames.Contains(n)) return true;
            for (int i = 0; i < HeadPrefixes.Length; i++)
                if (n.StartsWith(HeadPrefixes[i], System.StringComparison.Ordinal))
                    return true;

            // Cosmetic roots establish the intent; their descendants can use arbitrary mesh names
            // without polluting the authored model namespace.
            for (var p = t.parent; p != null; p = p.parent)
            {
                var ancestorName = p.name;
                for (int i = 0; i < CosmeticContainers.Length; i++)
                    if (ancestorName == CosmeticContainers[i]) return true;
            }
            return false;
        }

        public void SetRenderHidden(bool hidden)
        {
            // Repeated calls with the same state do nothing, so the recorded modes are not
            // overwritten.
            if (hidden == _hidden) return;
            // A model swap leaves destroyed entries as null; those are skipped, but new renderers
            // are picked up only by an explicit Refresh or an empty list.
            if (!_collected || _heads.Count == 0) Refresh();
            _hidden = hidden;

            for (int i = 0; i < _heads.Count; i++)
            {
                var r = _heads[i];
                if (r == null) continue;
                var orig = i < _origShadow.Count ? _origShadow[i] : UnityEngine.Rendering.ShadowCastingMode.On;
                // Renderers that never cast shadows stay off; all others become shadows-only,
                // keeping the player's shadow in first person.
                r.shadowCastingMode = hidden
                    ? (orig == UnityEngine.Rendering.ShadowCastingMode.Off
                        ? UnityEngine.Rendering.ShadowCastingMode.Off
                        : UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly)
                    : orig;
            }
        }
    }
}
