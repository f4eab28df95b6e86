/*
 * Trigger-based arena pieces that act on Player-tagged colliders. An abstract base caches each
 * collider's MovementService, returns it only when it is usable, and tells subclasses when a
 * cached player leaves. A bounce pad and a confetti cannon push the player's Rigidbody upward with
 * rate-limited impulses. A one-shot entrance moves the story to the boss encounter, activates the
 * boss and shows a timed banner. Each component makes its collider a trigger in Awake, and the
 * entrance ignores entries until Init supplies a story service.
 */
using System.Collections.Generic;
using JALMENIA.Core.Combat;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Story;
using JALMENIA.Services.Movement;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Base for arena hazard/boost zones: owns the one trigger-collider requirement,
    /// resolves the player's <see cref="MovementService"/> and forgets it when the player
    /// leaves the zone (so boosts/forces scoped to a zone are cleaned up reliably).
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public abstract class ArenaMechanicVolume : MonoBehaviour
    {
        /// <summary>
        /// Null results for non-player colliders are cached too, so later calls skip
        /// GetComponentInParent. Entries are removed only in OnTriggerExit.
        /// </summary>
        private readonly Dictionary<Collider, MovementService> _movementByCollider = new();

        protected virtual void Awake() => GetComponent<Collider>().isTrigger = true;

        protected MovementService ResolveMovement(Collider other)
        {
            if (!_movementByCollider.TryGetValue(other, out var movement))
            {
                movement = other.CompareTag("Player") ? other.GetComponentInParent<MovementService>() : null;
                _movementByCollider[other] = movement;
            }

            // The cached reference is checked again on every call, because the component may have
            // been disabled or destroyed after caching.
            if (movement == null || !movement.isActiveAndEnabled) return null;

            // Only a movement driven by a non-kinematic Rigidbody takes zone effects.
            var rb = movement.GetComponent<Rigidbody>();
            // A kinematic body is not moved by forces, so it gets no effect.
            if (rb == null || rb.isKinematic) return null;
            return movement;
        }

        private void OnTriggerExit(Collider other)
        {
            if (_movementByCollider.TryGetValue(other, out var movement))
            {
                _movementByCollider.Remove(other);
                // A cached null entry is removed without calling OnPlayerExit.
                if (movement != null) OnPlayerExit(movement, other);
            }
        }

        /// <summary>
        /// Hook for subclasses to undo zone-scoped effects on the resolved movement.
        /// </summary>
        protected virtual void OnPlayerExit(MovementService movement, Collider other) { }
    }

    [RequireComponent(typeof(Collider))]
    public sealed class BouncePlatform : MonoBehaviour
    {
        [SerializeField] private float launchForce = 16.0f;
        [SerializeField] private float cooldown = 0.25f;
        /// <summary>
        /// One timer is shared by all colliders, so a launch blocks every other player until the
        /// cooldown ends.
        /// </summary>
        private float _nextAllowed;

        private void Awake() => GetComponent<Collider>().isTrigger = true;

        private void OnTriggerEnter(Collider other) => Launch(other);
        /// <summary>
        /// Stay also launches, so a player still inside is launched again after each cooldown, at
        /// most about four times a second with 0.25 s.
        /// </summary>
        private void OnTriggerStay(Collider other) => Launch(other);

        private void Launch(Collider other)
        {
            if (Time.time < _nextAllowed) return;
            if (!other.CompareTag("Player")) return;

            var rb = other.GetComponent<Rigidbody>();
            if (rb == null) rb = other.GetComponentInParent<Rigidbody>();
            if (rb == null) return;

            // Reset vertical before impulse so spammed launches still feel consistent.
            var v = rb.linearVelocity;
            v.y = 0f;
            rb.linearVelocity = v;

            // Because vertical velocity was zeroed, the upward speed becomes launchForce divided
            // by mass, for example 16 on a body of mass 2 gives 8.
            rb.AddForce(Vector3.up * launchForce, ForceMode.Impulse);
            _nextAllowed = Time.time + cooldown;
        }
    }

    [RequireComponent(typeof(Collider))]
    public sealed class ConfettiCannon : MonoBehaviour
    {
        [SerializeField] private float burstForce = 15f;
        [SerializeField] private float burstInterval = 2.5f;
        private float _nextBurstTime;

        private void Awake() => GetComponent<Collider>().isTrigger = true;

        private void OnTriggerStay(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            if (Time.time < _nextBurstTime) return;

            // The timer advances before the Rigidbody lookup, so a player without a body still
            // uses up the interval.
            _nextBurstTime = Time.time + burstInterval;

            var rb = other.GetComponent<Rigidbody>();
            if (rb == null) rb = other.GetComponentInParent<Rigidbody>();
            // Existing vertical velocity is kept here, so the impulse adds to it.
            if (rb != null) rb.AddForce(Vector3.up * burstForce, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Level-2 DJ boss trigger. When the player enters the trigger at the arena entrance:
    /// advances the phase to Level-2, activates the DJ boss and shows a short banner.
    /// Fires only once.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class DjBoothEntrance : MonoBehaviour
    {
        [Header("Banner")]
        [SerializeField] private string bannerKey = "intro.boss.dj_reveal";
        [SerializeField] private string bannerFallback = "DJ seni gördü! Hipnoz topu hücumda!";
        [SerializeField] private float bannerSeconds = 3.5f;

        private IStoryService _story;
        private IBossService _boss;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private bool _fired;

        private void Awake() => GetComponent<Collider>().isTrigger = true;

        public void Init(IStoryService story, IBossService boss, IHUDService hud, ILocalizationService loc)
        {
            _story = story;
            _boss = boss;
            _hud = hud;
            _loc = loc;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_fired) return;
            if (!other.CompareTag("Player")) return;
            if (_story == null) return;
            // Returns without setting _fired, so later entries check the phase again.
            if (_story.Phase >= StoryPhase.BossEncounter) return;

            // Set before the side effects, so a second entry during this call cannot advance the
            // story twice.
            _fired = true;
            _story.AdvanceTo(StoryPhase.BossEncounter);
            _boss?.Activate();

            if (_hud != null)
            {
                var text = _loc != null ? _loc.Get(bannerKey) : bannerFallback;
                if (string.IsNullOrEmpty(text) || text == bannerKey) text = bannerFallback;
                _hud.ShowActionPrompt(text);
                // Drops any pending hide, so the banner always lasts a full bannerSeconds from the
                // latest show.
                CancelInvoke(nameof(HideBanner));
                Invoke(nameof(HideBanner), bannerSeconds);
            }
        }

        private void HideBanner() => _hud?.HideActionPrompt();
    }
}
