using System.Text;
using System.Text.RegularExpressions;

namespace JALMENIA.Core.Net {
    /// <summary>
    /// The nick a player shows to others: what the nick field allows, safe to put into rich text.
    /// </summary>
    public static class PlayerIdentity {
        public const int MaxNickLength = 12;

        private static readonly Regex RichTextTag = new Regex("<[^<>]*>");

        /// <summary>Trimmed, without rich-text tags or control characters, at most 12 characters; empty for blank input.</summary>
        public static string SanitizeNick(string raw) {
            if (string.IsNullOrWhiteSpace(raw)) {
                return string.Empty;
            }
            string noTags = RichTextTag.Replace(raw, string.Empty);
            var sb = new StringBuilder(noTags.Length);
            foreach (char c in noTags) {
                if (!char.IsControl(c) && c != '<' && c != '>') {
                    sb.Append(c);
                }
            }
            string nick = sb.ToString().Trim();
            if (nick.Length > MaxNickLength) {
                nick = nick.Substring(0, MaxNickLength).TrimEnd();
            }
            return nick;
        }
    }
}
