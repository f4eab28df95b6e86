using System;

namespace JALMENIA.Core.Localization {
    /// <summary>
    /// Central UI localization boundary. Gameplay systems must NOT call this;
    /// only UI panels subscribe to OnLocaleChanged and refresh their labels.
    /// </summary>
    public interface ILocalizationService {
        LocaleCode CurrentLocale { get; }
        event Action<LocaleCode> OnLocaleChanged;
        string Get(string key);
        /// <summary>
        /// args feed placeholders in the looked-up text; key lookup stays the same as the
        /// one-argument form.
        /// </summary>
        string Get(string key, params object[] args);
        void SetLocale(LocaleCode code);
    }
}
