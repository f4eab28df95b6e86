using System;
using System.Collections.Generic;
using JALMENIA.Core.Localization;
using UnityEngine;

namespace JALMENIA.Domain.Localization
{
    /// <summary>
    /// One locale's strings: key/value entries authored in the Inspector. Pure data, read by the
    /// localization service.
    /// </summary>
    [CreateAssetMenu(menuName = "JALMENIA/Localization Table", fileName = "LocalizationTable")]
    public sealed class LocalizationTable : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public string key;
            [TextArea(1, 4)] public string value;
        }

        [SerializeField] private LocaleCode locale = LocaleCode.TR;
        [SerializeField] private List<Entry> entries = new List<Entry>();

        public LocaleCode Locale => locale;

        /// <summary>The first entry with the key; false when the table has none.</summary>
        public bool TryGet(string key, out string value)
        {
            foreach (var e in entries)
            {
                if (e.key == key)
                {
                    value = e.value;
                    return true;
                }
            }
            value = null;
            return false;
        }
    }
}
