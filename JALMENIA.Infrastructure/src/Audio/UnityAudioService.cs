/*
 * Plays sound cues through Unity: a ring of eight reusable AudioSources for one-shots, plus one
 * looping AudioSource per sustained cue, created on first use. All of them live on a single hidden
 * host object that survives scene loads. Clip, pitch, jitter and volume come from the
 * AudioCueProfile, and a null profile or a cue without a clip makes a call do nothing. The host
 * also carries AudioListenerGuardian, which every half second of real time unpauses global audio,
 * restores near-zero global volume and leaves one enabled AudioListener when one can be found or
 * added.
 */
using System.Collections.Generic;
using JALMENIA.Core.Audio;
using JALMENIA.Domain.Audio;
using UnityEngine;

namespace JALMENIA.Infrastructure.Audio
{
    /// <summary>
    /// Listener upkeep. This guardian keeps one enabled listener on the tagged
    /// Main Camera (or the first listener found, or a runtime listener on a present
    /// camera) and restores pause/volume hijacks.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class AudioListenerGuardian : MonoBehaviour
    {
        /// <summary>
        /// Checks run at most twice per second of real time, and unscaled time keeps them running
        /// while Time.timeScale is 0.
        /// </summary>
        private const float CheckInterval = 0.5f;

        private float _nextCheck;

        private void Update()
        {
            // _nextCheck starts at 0, so the first Update runs a check at once.
            if (UnityEngine.Time.unscaledTime < _nextCheck)
            {
                return;
            }
            _nextCheck = UnityEngine.Time.unscaledTime + CheckInterval;

            // These are global switches: one stale frame silences the whole session.
            if (AudioListener.pause)
            {
                AudioListener.pause = false;
            }
            // Only volume below 0.01 counts as muted and is reset to full; a low but audible
            // setting such as 0.2 is left alone.
            if (AudioListener.volume < 0.01f)
            {
                AudioListener.volume = 1f;
            }

            // Listeners on inactive GameObjects are not returned, so they are neither chosen nor
            // disabled below.
            AudioListener[] listeners = FindObjectsByType<AudioListener>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            AudioListener keeper = null;
            foreach (AudioListener listener in listeners)
            {
                // A listener on a GameObject tagged MainCamera is preferred; if several are
                // tagged, whichever the unsorted search returns first wins.
                if (listener != null && listener.CompareTag("MainCamera"))
                {
                    keeper = listener;
                    break;
                }
            }
            if (keeper == null)
            {
                foreach (AudioListener listener in listeners)
                {
                    if (listener != null)
                    {
                        keeper = listener;
                        break;
                    }
                }
            }
            if (keeper == null)
            {
                // No listener at all: give a present camera a runtime listener.
                Camera audioCamera = Camera.main ?? FindAnyObjectByType<Camera>();
                if (audioCamera != null)
                {
                    // The added listener is not in the listeners array, so the final enable below
                    // is what switches it on.
                    keeper = audioCamera.gameObject.AddComponent<AudioListener>();
                }
            }
            if (keeper == null)
            {
                return;
            }

            // Every other found listener is disabled, e.g. a main camera and a second camera that
            // each carry a listener end with only the main camera's enabled.
            foreach (AudioListener listener in listeners)
            {
                if (listener != null)
                {
                    listener.enabled = listener == keeper;
                }
            }
            keeper.enabled = true;
        }
    }

    public sealed class UnityAudioService : IAudioService, System.IDisposable
    {
        /// <summary>
        /// A ninth Play reuses the first source, and PlayOneShot layers the new clip over anything
        /// still sounding there.
        /// </summary>
        private const int PoolSize = 8;
        private readonly AudioCueProfile _profile;
        private readonly AudioSource[] _pool;
        private readonly GameObject _host;
        /// <summary>
        /// Pool slot for the next Play; it wraps from 7 back to 0 and advances only when a clip is
        /// actually played.
        /// </summary>
        private int _next;

        // Dedicated looping voices — one per sustained cue.
        // Keyed by cue so StopLoop can find exactly the voice PlayLoop claimed; a
        // pooled one-shot can never be the victim because these never enter the pool.
        private readonly Dictionary<AudioCue, AudioSource> _loops = new Dictionary<AudioCue, AudioSource>();

        public UnityAudioService(AudioCueProfile profile)
        {
            _profile = profile;
            if (_profile == null)
            {
                Debug.LogError("[Audio] AudioCueProfile is NULL — ALL game sound is muted. Re-assign SplashSquad_AudioCueProfile on GameLifetimeScope (or rebuild the scene: Tools → Splash Ball Party → Build Pool Day Scene).");
            }
            _host = new GameObject("AudioPool");
            Object.DontDestroyOnLoad(_host);
            // HideAndDontSave keeps the host out of the hierarchy and out of scene saves.
            _host.hideFlags = HideFlags.HideAndDontSave;

            _pool = new AudioSource[PoolSize];
            for (int i = 0; i < PoolSize; i++)
            {
                AudioSource source = _host.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.spatialBlend = 0f;
                _pool[i] = source;
            }

            // Attaching the guardian to the host ties its lifetime to the pool, and Dispose
            // removes both together.
            _host.AddComponent<AudioListenerGuardian>();
        }

        public void Play(AudioCue cue)
        {
            if (cue == AudioCue.None)
            {
                return;
            }

            if (_profile == null)
            {
                return;
            }

            if (!_profile.TryGet(cue, out AudioCueProfile.CueEntry entry))
            {
                return;
            }

            if (entry.Clip == null)
            {
                return;
            }

            AudioSource source = _pool[_next];
            _next = (_next + 1) % PoolSize;
            // Non-positive pitch falls back to 1, then jitter scales it, e.g. Pitch 1.2 with
            // PitchJitter 0.1 gives a pitch between 1.08 and 1.32.
            float pitch = entry.Pitch > 0f ? entry.Pitch : 1f;
            if (entry.PitchJitter > 0f)
            {
                pitch *= Random.Range(1f - entry.PitchJitter, 1f + entry.PitchJitter);
            }

            source.pitch = pitch;
            // Volume is clamped to 0..1, so 1.5 plays at 1 and a negative value plays silently.
            source.PlayOneShot(entry.Clip, Mathf.Clamp01(entry.Volume));
        }

        /// <summary>
        /// Looping cue on its own AudioSource on the pool host object, so
        /// DontDestroyOnLoad covers it.
        /// </summary>
        public void PlayLoop(AudioCue cue)
        {
            if (cue == AudioCue.None || _profile == null)
            {
                return;
            }

            if (!_profile.TryGet(cue, out AudioCueProfile.CueEntry entry) || entry.Clip == null)
            {
                return;
            }

            AudioSource source;
            // A source is created on a cue's first use, or when the stored one was destroyed, and
            // is then kept for that cue.
            if (!_loops.TryGetValue(cue, out source) || source == null)
            {
                source = _host.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.spatialBlend = 0f;
                source.loop = true;
                _loops[cue] = source;
            }

            // Calling PlayLoop again for a cue already looping the same clip leaves it running
            // rather than restarting it.
            if (source.isPlaying && source.clip == entry.Clip)
            {
                return;
            }

            source.clip = entry.Clip;
            source.pitch = entry.Pitch > 0f ? entry.Pitch : 1f;
            // Unlike Play, a Volume of 0 or below means full volume here: 0 plays at 1, while 0.4
            // stays 0.4.
            source.volume = Mathf.Clamp01(entry.Volume > 0f ? entry.Volume : 1f);
            source.Play();
        }

        public void StopLoop(AudioCue cue)
        {
            AudioSource source;
            // Stopping keeps the source in _loops for reuse by a later PlayLoop, and cues that
            // were never started are ignored.
            if (_loops.TryGetValue(cue, out source) && source != null && source.isPlaying)
            {
                source.Stop();
            }
        }

        public void Dispose()
        {
            if (_host != null)
            {
                Object.Destroy(_host);
            }
        }
    }
}
