/*
 * Owns one UnityInputService built from the current scheme, ticks it each frame in Update, and
 * disposes it when the scheme changes or the component is destroyed.
 */
using JALMENIA.Core.Input;
using JALMENIA.Infrastructure.Input;
using UnityEngine;

namespace JALMENIA.Bootstrap.Coop
{
    /// <summary>
    /// In-scene bridge — expose local <see cref="IInputService"/> theo scheme
    /// ra <see cref="ILocalInputProvider"/>. UnityInputService được tick mỗi frame trong Update.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LocalPlayerInput : MonoBehaviour, ILocalInputProvider
    {
        private UnityInputService _service;
        private PlayerInputScheme _scheme;

        public IInputService Input => _service;
        public PlayerInputScheme Scheme => _scheme;

        public void SetScheme(PlayerInputScheme scheme)
        {
            _scheme = scheme;
            // The old service is disposed before being replaced, not just dropped.
            _service?.Dispose();
            _service = new UnityInputService(scheme);
        }

        private void Awake()
        {
            // If SetScheme ran before Awake, that service is kept; otherwise one is built from the
            // default scheme value.
            if (_service == null)
                _service = new UnityInputService(_scheme);
        }

        private void Update()
        {
            _service?.Tick();
        }

        private void OnDestroy()
        {
            _service?.Dispose();
            // Cleared so later null-checked calls skip the disposed service.
            _service = null;
        }
    }
}
