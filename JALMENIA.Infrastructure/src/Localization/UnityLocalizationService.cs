using System;
using JALMENIA.Core.Localization;
using JALMENIA.Domain.Localization;

namespace JALMENIA.Infrastructure.Localization
{
    /// <summary>
    /// Looks keys up in the tables of the current locale. A key no table of that locale holds
    /// comes back as an empty string: callers test for empty (next to "[[" or the key itself)
    /// and show their own built-in text instead.
    /// </summary>
    public sealed class UnityLocalizationService : ILocalizationService
    {
        private readonly LocalizationTable[] _tables;

        public UnityLocalizationService(LocalizationTable[] tables, LocaleCode defaultLocale)
        {
            _tables = tables ?? Array.Empty<LocalizationTable>();
            CurrentLocale = defaultLocale;
        }

        public LocaleCode CurrentLocale { get; private set; }

        public event Action<LocaleCode> OnLocaleChanged;

        public string Get(string key)
        {
            foreach (LocalizationTable table in _tables)
            {
                if (table != null && table.Locale == CurrentLocale && table.TryGet(key, out string value))
                {
                    return value ?? string.Empty;
                }
            }
            return string.Empty;
        }

        public string Get(string key, params object[] args)
        {
            return string.Format(Get(key), args);
        }

        public void SetLocale(LocaleCode code)
        {
            if (code == CurrentLocale)
            {
                return;
            }
            CurrentLocale = code;
            OnLocaleChanged?.Invoke(code);
        }
    }
}
