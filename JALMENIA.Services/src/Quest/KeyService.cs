using System;
using System.Collections.Generic;
using JALMENIA.Core.Quest;

namespace JALMENIA.Services.Quest {
    /// <summary>Keys held by the player; each key is granted, and announced, once.</summary>
    public sealed class KeyService : IKeyService {
        private readonly HashSet<string> _keys = new HashSet<string>();

        public event Action<string> OnKeyGranted;

        public bool Has(string keyId) => keyId != null && _keys.Contains(keyId);

        public void Grant(string keyId) {
            if (keyId == null || !_keys.Add(keyId)) return;
            OnKeyGranted?.Invoke(keyId);
        }
    }
}
