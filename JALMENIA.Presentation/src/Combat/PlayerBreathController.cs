/*
 * Tracks a player's air supply while submerged in water volumes and turns running out of air into
 * periodic one-point damage through an injected IHealthService. Callers report entering and
 * leaving volumes through EnterWater and ExitWater. Each frame Update checks whether the head
 * point is below the current volume's surface, drains or refills breath, and raises
 * OnBreathChanged with a fraction of a full breath.
 */
using System;
using System.Collections.Generic;
using JALMENIA.Core.Combat;
using JALMENIA.Presentation.Level;
using UnityEngine;
using VContainer;

namespace JALMENIA.Presentation.Combat
{
    public sealed class PlayerBreathController : MonoBehaviour
    {
        [Header("Air supply")]
        [Tooltip("Seconds of air the player has from a full breath.")]
        [Min(1f)]
        [SerializeField] private float maxBreathSeconds = 18f;

        [Tooltip("How fast (seconds-of-air per real second) air recovers while head is above water.")]
        [Min(0.1f)]
        [SerializeField] private float recoveryPerSecond = 12f;

        [Header("Drowning")]
        [Tooltip("Seconds between heart-loss ticks once breath is empty and head is still underwater.")]
        [Min(0.25f)]
        [SerializeField] private float drownTickSeconds = 1.2f;

        [Header("Head probe")]
        [Tooltip("Local Y of the head relative to the player root (capsule top).")]
        [SerializeField] private float headLocalY = 1.7f;

        /// <summary>
        /// Kept between 0 and maxBreathSeconds; Awake fills it.
        /// </summary>
        private float _breathSeconds;
        private float _drownTimer;
        private bool _isUnderwater;
        private WaterVolume _currentWater;
        private readonly List<WaterVolume> _waters = new List<WaterVolume>();
        private IHealthService _health;

        public event Action<float> OnBreathChanged;
        public event Action OnUnderwaterChanged;

        /// <summary>
        /// For example, 9 seconds left out of 18 gives 0.5.
        /// </summary>
        public float BreathFraction01 => _breathSeconds / maxBreathSeconds;

        public bool IsUnderwater => _isUnderwater;

        [Inject]
        public void Construct(IHealthService health)
        {
            _health = health;
        }

        private void Awake()
        {
            _breathSeconds = maxBreathSeconds;
        }

        public void EnterWater(WaterVolume vol)
        {
            // A volume entered twice is listed twice and stays in the list until it is exited
            // twice.
            _waters.Add(vol);
            _currentWater = vol;
        }

        public void ExitWater(WaterVolume vol)
        {
            // Another volume may have been entered first; exiting the current volume falls back to
            // a volume the player is still inside, if any.
            _waters.Remove(vol);
            if (_currentWater == vol) _currentWater = _waters.Count > 0 ? _waters[_waters.Count - 1] : null;
            // Leaving any volume clears the underwater flag at once; the next Update recomputes it
            // against whatever volume remains.
            if (_isUnderwater)
            {
                _isUnderwater = false;
                OnUnderwaterChanged?.Invoke();
            }
        }

        private void Update()
        {
            bool wasUnder = _isUnderwater;
            // Head height is root Y plus headLocalY; with the root at 0 and headLocalY 1.7, a
            // surface at 2.0 counts as underwater.
            _isUnderwater = _currentWater != null &&
                            transform.position.y + headLocalY < _currentWater.SurfaceY;

            if (_isUnderwater != wasUnder) OnUnderwaterChanged?.Invoke();

            if (_isUnderwater)
            {
                _breathSeconds -= Time.deltaTime;
                // Breath clamps at zero, then each drownTickSeconds of continued submersion costs
                // 1 health. Without a health service the timer keeps growing and no damage is
                // dealt.
                if (_breathSeconds <= 0f)
                {
                    _breathSeconds = 0f;
                    _drownTimer += Time.deltaTime;
                    if (_drownTimer >= drownTickSeconds && _health != null)
                    {
                        _drownTimer = 0f;
                        _health.TakeDamage(1);
                    }
                }
            }
            else
            {
                // Surfacing resets the drown timer, so damage waits a full tick on the next dive.
                // At the default 12 per second, an empty 18-second supply refills in 1.5 seconds.
                _drownTimer = 0f;
                if (_breathSeconds < maxBreathSeconds)
                    _breathSeconds = Mathf.Min(maxBreathSeconds, _breathSeconds + recoveryPerSecond * Time.deltaTime);
            }

            // Raised every frame, even when the value is unchanged.
            OnBreathChanged?.Invoke(BreathFraction01);
        }
    }
}
