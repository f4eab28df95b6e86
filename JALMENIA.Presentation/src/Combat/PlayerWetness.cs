using System;
using System.Collections.Generic;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Combat;
using JALMENIA.Domain.Combat;
using JALMENIA.Presentation.Level;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// How wet a player is. Splashes add wetness (head or body multiplier of the profile); it dries
    /// off after a delay; at the maximum the player is soaked and OnSoaked is raised. With auto
    /// recovery on, a soaked player dries out after the profile's recover time; off, they stay
    /// soaked until ResetDry. Inside a safe zone (the pool) the player is protected from splashes.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PlayerWetness : MonoBehaviour, IWettable
    {
        [Tooltip("Wetness tuning; the default profile is used when none is assigned.")]
        [SerializeField] private WetnessProfile profile;

        private readonly HashSet<Collider> _safeZones = new HashSet<Collider>();
        private IAudioService _audio;
        private float _wetness;
        private bool _soaked;
        private bool _autoRecover = true;
        private float _lastSplashTime = -100f;
        private float _soakedTime;

        public event Action OnSoaked;

        public float Wetness01 => Profile.MaxWetness > 0f ? Mathf.Clamp01(_wetness / Profile.MaxWetness) : 0f;
        public bool IsSoaked => _soaked;
        public bool IsProtected => _safeZones.Count > 0;

        private WetnessProfile Profile
        {
            get
            {
                if (profile == null) profile = WetnessProfile.Default();
                return profile;
            }
        }

        public void SetAudio(IAudioService audio) => _audio = audio;

        public void SetAutoRecover(bool on) => _autoRecover = on;

        public void Splash(float amount, bool headshot)
        {
            // Protected players and already soaked ones take no more water.
            if (_soaked || IsProtected || amount <= 0f) return;
            _wetness += amount * (headshot ? Profile.HeadMultiplier : Profile.BodyMultiplier);
            _lastSplashTime = Time.time;
            if (_wetness < Profile.MaxWetness)
            {
                _audio?.Play(AudioCue.Soak);
                return;
            }
            _wetness = Profile.MaxWetness;
            _soaked = true;
            _soakedTime = Time.time;
            _audio?.Play(AudioCue.SoakOut);
            OnSoaked?.Invoke();
        }

        /// <summary>Removes wetness (a dry zone); a soaked player stays soaked.</summary>
        public void Dry(float amount)
        {
            if (_soaked) return;
            _wetness = Mathf.Max(0f, _wetness - amount);
        }

        public void ResetDry()
        {
            _wetness = 0f;
            _soaked = false;
            _lastSplashTime = -100f;
        }

        /// <summary>Forgets every safe zone; used when the body's colliders are switched off.</summary>
        public void ClearSafeZones() => _safeZones.Clear();

        private void Update()
        {
            if (_soaked)
            {
                if (_autoRecover && Time.time - _soakedTime >= Profile.SoakedRecoverSeconds) ResetDry();
                return;
            }
            if (_wetness > 0f && Time.time - _lastSplashTime >= Profile.DryDelaySeconds)
                _wetness = Mathf.Max(0f, _wetness - Profile.DryPerSecond * Time.deltaTime);
        }

        // The pool's water volume is the safe zone.
        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<WaterVolume>() != null) _safeZones.Add(other);
        }

        private void OnTriggerExit(Collider other) => _safeZones.Remove(other);
    }
}
