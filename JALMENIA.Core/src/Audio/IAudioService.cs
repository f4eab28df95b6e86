namespace JALMENIA.Core.Audio {
    /// <summary>
    /// SFX çağırma arayüzü (SFX/VO event-only). Hiçbir sistem bir
    /// AudioSource veya AudioClip TUTMAZ; tüm çağrılar tek bir <see cref="AudioCue"/>
    /// enum ID'si üzerinden bu servise iner.
    /// </summary>
    public interface IAudioService {
        void Play(AudioCue cue);
        /// <summary>
        /// Each PlayLoop needs a matching StopLoop with the same cue, since loops are addressed
        /// only by cue id.
        /// </summary>
        void PlayLoop(AudioCue cue);
        void StopLoop(AudioCue cue);
    }
}
