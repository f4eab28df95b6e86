// Stand-in for the Unity engine's audio components. Nothing is heard: AudioSource records what it
// is told to play, keeps its state and writes each clip it starts to the console ("♪ ThrowLob"), the
// way the text screen stands in for the display; AudioListener keeps the global pause and volume switches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Every one-shot played, with its volume scale, in order.</summary>
        public readonly List<(AudioClip clip, float volumeScale)> playedOneShots = new List<(AudioClip, float)>();

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            playedOneShots.Add((clip, volumeScale));
            Heard(clip);
        }

        // A clip has no length here, so a started clip plays until stopped.
        public void Play()
        {
            isPlaying = clip != null;
            Heard(clip);
        }

        private static void Heard(AudioClip clip)
        {
            if (clip != null) Console.WriteLine("♪ " + clip.name);
        }
        public void Stop() => isPlaying = false;
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }
}
