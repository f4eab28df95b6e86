using System.Collections.Generic;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Combat;
using JALMENIA.Domain.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// A pooled throwable, placed inactive in the scene and launched by ThrowController. It flies a
    /// ballistic arc under the definition's gravity and bursts on the first surface it meets:
    /// wettables within the splash radius are soaked (full at the centre, the edge fraction at the
    /// rim; never the thrower, never on a cosmetic replay), an IDamageable hit directly takes the
    /// definition's damage, and a splat is left. An un-hit projectile recycles after its lifetime.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ThrowableProjectile : MonoBehaviour
    {
        [SerializeField] private ThrowableDefinition definition;
        [Tooltip("Layers the projectile treats as solid.")]
        [SerializeField] private LayerMask hitMask = ~0;

        private static readonly RaycastHit[] HitBuf = new RaycastHit[8];
        private static readonly Collider[] OverlapBuf = new Collider[32];

        private IAudioService _audio;
        private Vector3 _velocity;
        private float _gravityY;
        private float _expireAt;
        private bool _cosmeticOnly;
        private Transform _thrower;
        private Vector3 _spinAxis;
        private float _spinSpeed;
        private bool _active;

        public ThrowableDefinition Definition => definition;
        public bool IsActive => _active;

        public void SetAudio(IAudioService audio) => _audio = audio;

        /// <summary>Initial velocity: the aim direction lifted by the upward bias, at launch speed.</summary>
        public static Vector3 LaunchVelocity(ThrowableDefinition def, Vector3 dir)
        {
            return (dir.normalized + Vector3.up * def.UpwardBias).normalized * def.LaunchSpeed;
        }

        public static float GravityY(ThrowableDefinition def) => Physics.gravity.y * def.GravityScale;

        public void Launch(Vector3 origin, Vector3 dir, int seed, bool cosmeticOnly, Transform thrower = null)
        {
            if (definition == null) return;
            _velocity = LaunchVelocity(definition, dir);
            _gravityY = GravityY(definition);
            _expireAt = Time.time + definition.Lifetime;
            _cosmeticOnly = cosmeticOnly;
            _thrower = thrower;
            // The seed gives every peer the same tumble for one throw.
            var rng = new System.Random(seed);
            _spinAxis = new Vector3((float)rng.NextDouble() - 0.5f, (float)rng.NextDouble() - 0.5f, (float)rng.NextDouble() - 0.5f);
            if (_spinAxis.sqrMagnitude < 0.0001f) _spinAxis = Vector3.right;
            _spinSpeed = 180f + (float)rng.NextDouble() * 360f;

            transform.SetParent(null, true);
            transform.position = origin;
            transform.rotation = Quaternion.identity;
            float s = definition.VisualScale;
            // A balloon flies as a squashed blob, a snowball as a round ball.
            transform.localScale = definition.IsBalloon ? new Vector3(s, s * 0.8f, s) : Vector3.one * s;
            _active = true;
            gameObject.SetActive(true);
        }

        private void Update()
        {
            if (!_active) return;
            float dt = Time.deltaTime;
            if (Time.time >= _expireAt) { Recycle(); return; }

            Vector3 from = transform.position;
            Vector3 to = from + _velocity * dt + new Vector3(0f, 0.5f * _gravityY * dt * dt, 0f);
            _velocity.y += _gravityY * dt;
            Vector3 seg = to - from;
            float len = seg.magnitude;
            if (len > 0.0001f && FirstHit(from, seg / len, len, out RaycastHit hit))
            {
                Burst(hit.point, hit.normal, hit.collider);
                return;
            }
            transform.position = to;
            transform.rotation = Quaternion.AngleAxis(_spinSpeed * dt, _spinAxis) * transform.rotation;
        }

        // Nearest solid hit along the step, skipping the projectile itself and its thrower.
        private bool FirstHit(Vector3 origin, Vector3 dir, float dist, out RaycastHit best)
        {
            best = default;
            bool found = false;
            float bestD = float.MaxValue;
            int n = Physics.RaycastNonAlloc(origin, dir, HitBuf, dist, hitMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                RaycastHit h = HitBuf[i];
                Transform t = h.collider.transform;
                if (t.IsChildOf(transform) || (_thrower != null && t.root == _thrower.root)) continue;
                if (h.distance < bestD) { bestD = h.distance; best = h; found = true; }
            }
            return found;
        }

        private void Burst(Vector3 point, Vector3 normal, Collider direct)
        {
            _audio?.Play(AudioCue.SplatImpact);
            if (!_cosmeticOnly)
            {
                var damageable = direct != null ? direct.GetComponentInParent<IDamageable>() : null;
                damageable?.TakeDamage(definition.Damage);
                SoakAround(point, direct);
            }
            SplatPool.Splat(point, normal, definition.SplatColor, null, definition.SplatScale);
            Recycle();
        }

        private void SoakAround(Vector3 point, Collider direct)
        {
            float radius = definition.SplashRadius;
            var soaked = new HashSet<IWettable>();
            if (direct != null)
            {
                // The directly hit player takes the full amount even with no splash radius.
                var w = direct.GetComponentInParent<IWettable>();
                if (w != null && !IsThrower(w)) { soaked.Add(w); w.Splash(definition.WetnessAmount, false); }
            }
            if (radius <= 0f) return;
            int n = Physics.OverlapSphereNonAlloc(point, radius, OverlapBuf, hitMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                Collider c = OverlapBuf[i];
                var w = c.GetComponentInParent<IWettable>();
                if (w == null || soaked.Contains(w) || IsThrower(w)) continue;
                soaked.Add(w);
                float d = Vector3.Distance(point, c.ClosestPoint(point));
                float fraction = Mathf.Lerp(1f, definition.SplashMinFraction, Mathf.Clamp01(d / radius));
                w.Splash(definition.WetnessAmount * fraction, false);
            }
        }

        private bool IsThrower(IWettable w)
        {
            return _thrower != null && w is Component c && c.transform.root == _thrower.root;
        }

        private void Recycle()
        {
            _active = false;
            _thrower = null;
            gameObject.SetActive(false);
        }
    }
}
