/*
 * Six-digit party code, generated at random or parsed from typed input, with validity checked
 * character by character.
 */
using System;

namespace JALMENIA.Core.Net {
    /// <summary>
    /// Six-digit code that names a hosted party; it is the session name friends type to join.
    /// default(PartyCode) is invalid.
    /// </summary>
    public readonly struct PartyCode {
        public const int Length = 6;

        public string Value { get; }

        public bool IsValid => IsSixDigits(Value);

        private PartyCode(string value) {
            Value = value;
        }

        public static PartyCode Generate() {
            // Next's upper bound is exclusive, so codes range from 000000 to 999999; "D6" pads
            // with zeros, so 42 becomes "000042".
            return new PartyCode(Random.Shared.Next(0, 1000000).ToString("D6"));
        }

        public static bool TryParse(string s, out PartyCode code) {
            // Surrounding whitespace is trimmed, so " 012345 " parses as "012345"; null input
            // fails and leaves code at default.
            string trimmed = s?.Trim();
            if (!IsSixDigits(trimmed)) {
                code = default;
                return false;
            }
            code = new PartyCode(trimmed);
            return true;
        }

        private static bool IsSixDigits(string s) {
            if (s == null || s.Length != Length) {
                return false;
            }
            foreach (char c in s) {
                // Only ASCII 0 to 9 count; other Unicode digits fail.
                if (c < '0' || c > '9') {
                    return false;
                }
            }
            return true;
        }
    }
}
