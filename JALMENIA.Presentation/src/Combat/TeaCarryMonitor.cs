/*
 * Spills carried tea when the player's hearts drop or when any breath controller reports being
 * under water. Drops are checked on health events and water every frame while carrying; Construct
 * re-subscribes safely on repeated injection.
 */
using JALMENIA.Core.Combat;
using JALMENIA.Core.Quest;
using UnityEngine;
using VContainer;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Watches the player carrying the photographer's tea: getting hurt or going under water spills
    /// it, so the cup has to be fetched again.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class TeaCarryMonitor : MonoBehaviour
    {
        private ICarryService _carry;
        private IHealthService _health;
        private int _lastHearts;

        [Inject]
        public void Construct(ICarryService carry, IHealthService health)
        {
            if (_health != null) _health.OnHeartsChanged -= OnHeartsChanged;
            _carry = carry;
            _health = health;
            if (_health == null) return;
            _lastHearts = _health.CurrentHearts;
            _health.OnHeartsChanged += OnHeartsChanged;
        }

        private void OnHeartsChanged(int hearts)
        {
            bool hurt = hearts < _lastHearts;
            // The last count is updated even when nothing is carried, so a later drop is measured
            // from the current value.
            _lastHearts = hearts;
            if (hurt && _carry != null && _carry.IsCarrying) _carry.SpillTea();
        }

        private void Update()
        {
            if (_carry == null || !_carry.IsCarrying) return;
            // Searches every breath controller each frame, so any one under water spills the tea;
            // the return stops after the first spill.
            foreach (var breath in Object.FindObjectsByType<PlayerBreathController>(FindObjectsSortMode.None))
            {
                if (breath.IsUnderwater) { _carry.SpillTea(); return; }
            }
        }

        private void OnDestroy()
        {
            // Matches the subscription in Construct, so the service does not call back into a
            // destroyed component.
            if (_health != null) _health.OnHeartsChanged -= OnHeartsChanged;
        }
    }
}
