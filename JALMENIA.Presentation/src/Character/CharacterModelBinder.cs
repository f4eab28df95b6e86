using JALMENIA.Domain.Characters;
using UnityEngine;

namespace JALMENIA.Presentation.Character
{
    /// <summary>
    /// Swaps ONLY the visible "Visuals" child on the player persona. The Visuals mesh is
    /// visual-only, so removing and swapping it leaves the player's own physics and
    /// movement components untouched.
    ///
    /// The newly chosen character is dropped in under "Visuals" at the roster's visual scale,
    /// and the model is re-seated so its lowest visible point lands on the player's origin.
    /// The capsule collider is then fitted to the model's bounds.
    ///
    /// The bounds search is limited to the model and its descendants; it never walks an
    /// ancestor or the scene.
    /// </summary>
    public static class CharacterModelBinder
    {
        /// <summary>Swap the Visuals child to the roster model for optionId. Safe no-op when a name is not yet mapped.</summary>
        public static void Bind(GameObject player, CharacterRoster roster, int optionId)
        {
            if (player == null || roster == null) return;

            // Prefab lookup comes before any destruction, so an unmapped optionId leaves the
            // current model fully intact.
            var model = roster.Prefab(optionId);
            if (model == null) return; // not mapped yet — keep current model

            var visuals = FindVisuals(player.transform);
            if (visuals == null) return;

            // Remove ONLY the existing "Visuals" hierarchy (old model).
            for (int i = visuals.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(visuals.GetChild(i).gameObject);

            // Reset Visuals placement and apply the roster scale before fitting the new model.
            visuals.localPosition = Vector3.zero;
            // Scale is set on Visuals, not on the model, so the model itself stays at unit local
            // scale and the bounds read later already include the roster scale.
            visuals.localScale = Vector3.one * roster.VisualScale;

            var go = UnityEngine.Object.Instantiate(model, visuals);
            go.name = "CharacterModel";
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            // Stripping must precede the bounds fit and animator wiring so the model's own
            // colliders and scripts never act on the player body.
            StripToVisualOnly(go);

            // Destroy is deferred to end of frame, but the old children never enter this search
            // because it walks only the new model.
            AlignFeetAndFitCollider(player, go);

            // The search includes inactive children, so an Animator on a disabled child is still
            // rebound.
            var anim = go.GetComponentInChildren<Animator>(true);
            if (anim != null)
            {
                if (roster.LocomotionController != null)
                    anim.runtimeAnimatorController = roster.LocomotionController;
                // Root motion stays off so the model never moves itself away from the feet
                // alignment done above.
                anim.applyRootMotion = false; // HumanoidCharacterAnimator drives locomotion params
            }

            var animator = player.GetComponent<HumanoidCharacterAnimator>();
            // The player-level animator outlives each swap; it is handed the new Animator, or null
            // when the model has none, which clears its cached parameter flags.
            animator?.SetAnimator(anim);
        }

        /// <summary>Disable scripts/colliders so a dropped authoring prefab is purely visual.</summary>
        public static void StripToVisualOnly(GameObject model)
        {
            // Called on both live and preview models; every descendant, including inactive ones,
            // is covered.
            if (model == null) return;

            foreach (var behaviour in model.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour != null) behaviour.enabled = false;
            }

            foreach (var col in model.GetComponentsInChildren<Collider>(true))
            {
                if (col != null) col.enabled = false;
            }

            foreach (var body in model.GetComponentsInChildren<Rigidbody>(true))
            {
                // Kinematic bodies ignore gravity and forces, so a dropped prefab's Rigidbody
                // cannot fall or be pushed while parented under the player.
                if (body != null) body.isKinematic = true;
            }
        }

        /// <summary>
        /// Move the model so its visible feet land on the player's origin, then fit
        /// the capsule to the model's bounds.
        /// </summary>
        private static void AlignFeetAndFitCollider(GameObject player, GameObject model)
        {
            if (player == null || model == null) return;

            if (!TryGetModelVisualBoundsIgnoringStates(model, out var modelBounds))
            {
                // No visible renderers - nothing to fit; collider keeps its current shape.
                return;
            }

            var originY = player.transform.position.y;

            // Example: origin at y=2.0 and mesh bottom at y=1.7 gives dy=0.3, lifting the model so
            // the lowest point sits on the origin.
            var dy = originY - modelBounds.min.y;
            // Shifts under half a millimetre are skipped to avoid nudging the transform on every
            // bind.
            if (Mathf.Abs(dy) > 0.0005f)
            {
                model.transform.position += Vector3.up * dy;
                // The cached bounds are moved by the same amount so the collider below is fitted
                // to the seated model without a second scan.
                modelBounds.center += Vector3.up * dy;
            }

            var capsule = player.GetComponent<CapsuleCollider>();
            if (capsule == null) return; // sandbox player without a collider - nothing else to do

            // A floor of 0.5 keeps a tiny or flat model from producing a degenerate capsule.
            var height = Mathf.Max(0.5f, modelBounds.size.y);
            // Centre is relative to the player origin; this assumes the player transform is
            // unscaled and unrotated in Y.
            var centerY = modelBounds.center.y - originY;
            // Example: a 1.4 m wide model gives 0.7, clamped to 0.6; a 0.3 m wide one gives 0.15,
            // raised to 0.28.
            var radius = Mathf.Clamp(Mathf.Max(modelBounds.size.x, modelBounds.size.z) * 0.5f, 0.28f, 0.6f);
            // A capsule needs radius no more than half its height, so short models shrink the
            // radius.
            radius = Mathf.Min(radius, height * 0.5f);

            capsule.direction = 1; // local Y
            capsule.height = height;
            capsule.center = new Vector3(0f, centerY, 0f);
            capsule.radius = radius;
        }

        /// <summary>World-space render bounds of the visible model, INCLUDING disabled renderers.</summary>
        private static bool TryGetModelVisualBoundsIgnoringStates(GameObject go, out Bounds bounds)
        {
            bounds = default;
            var renderers = go.GetComponentsInChildren<Renderer>(true);
            bool any = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                if (r == null) continue;
                // Particle bounds change with emitted particles and would distort the feet and
                // capsule fit.
                if (r is ParticleSystemRenderer) continue;
                // The first renderer seeds the bounds; encapsulating into default bounds would
                // drag the box to the world origin.
                if (!any) { bounds = r.bounds; any = true; }
                else bounds.Encapsulate(r.bounds);
            }
            return any;
        }

        private static Transform FindVisuals(Transform root)
        {
            // Direct child first.
            var direct = root.Find("Visuals");
            // A direct child named Visuals wins over any deeper match.
            if (direct != null) return direct;

            // Fallback only if the hierarchy was nested somewhere unexpected.
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == "Visuals") return t;

            return null;
        }
    }
}
