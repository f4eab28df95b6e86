/*
 * Stores designer-authored playback settings for each sound cue in a Unity asset. TryGet walks the
 * serialized entries in order and copies out the first one whose Cue matches.
 */
using System;
using JALMENIA.Core.Audio;
using UnityEngine;

namespace JALMENIA.Domain.Audio
{
    /// <summary>
    /// Maps each semantic <see cref="AudioCue"/> to a clip + volume + pitch jitter.
    /// Swap clips (jumped.wav, landed.wav, …) without touching code.
    /// </summary>
    [CreateAssetMenu(fileName = "SplashSquad_AudioCueProfile", menuName = "Splash Squad/Audio Cue Profile", order = 1)]
    public sealed class AudioCueProfile : ScriptableObject
    {
        [Serializable]
        public struct CueEntry
        {
            public AudioCue Cue;
            public AudioClip Clip;
            [Range(0f, 1f)] public float Volume;
            [Range(0.5f, 2f)] public float Pitch;
            [Range(0f, 0.3f)] public float PitchJitter;
        }

        [SerializeField] private CueEntry[] entries = Array.Empty<CueEntry>();

        public bool TryGet(AudioCue cue, out CueEntry entry)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                // When two entries share a cue, only the first is ever returned.
                if (entries[i].Cue == cue)
                {
                    entry = entries[i];
                    return true;
                }
            }

            // A miss yields a default entry with a null Clip and zero Volume and Pitch, so callers
            // must check the return value before using it.
            entry = default;
            return false;
        }
    }
}
