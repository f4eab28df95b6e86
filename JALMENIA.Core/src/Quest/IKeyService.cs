/*
 * Grants string-identified keys, answers ownership queries and announces grants.
 */
using System;

namespace JALMENIA.Core.Quest {
    public interface IKeyService {
        bool Has(string keyId);
        void Grant(string keyId);
        event Action<string> OnKeyGranted;
    }
}
