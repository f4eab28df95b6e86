/*
 * Checks three core helpers: party code parsing and generation, nickname sanitizing, and team
 * display names.
 */
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using Xunit;

namespace JALMENIA.Tests.Core
{
    public class CoreTypesTests
    {
        [Fact]
        public void PartyCode_parses_six_digits_only()
        {
            // Surrounding spaces are trimmed and leading zeros kept, so the value is the six-digit
            // string itself; five digits or any letter fail.
            Assert.True(PartyCode.TryParse(" 012345 ", out var code));
            Assert.Equal("012345", code.Value);
            Assert.True(code.IsValid);
            Assert.False(PartyCode.TryParse("12345", out _));
            Assert.False(PartyCode.TryParse("12a456", out _));
            Assert.False(PartyCode.TryParse(null, out var none));
            Assert.False(none.IsValid);
            Assert.True(PartyCode.Generate().IsValid);
        }

        [Fact]
        public void SanitizeNick_strips_rich_text_and_limits_length()
        {
            Assert.Equal("Ali", PlayerIdentity.SanitizeNick("  <color=red>Ali</color>\n"));
            // Nicknames are cut to twelve characters, so sixteen letters keep A through L.
            Assert.Equal("ABCDEFGHIJKL", PlayerIdentity.SanitizeNick("ABCDEFGHIJKLMNOP"));
            Assert.Equal("", PlayerIdentity.SanitizeNick("   "));
            Assert.Equal("", PlayerIdentity.SanitizeNick(null));
        }

        [Fact]
        public void TeamInfo_names_fit_the_network_string_and_none_is_empty()
        {
            Assert.Equal("", TeamInfo.DisplayName(Team.None));
            // Red and blue names are 1 to 16 characters, and Team.None maps to empty.
            Assert.InRange(TeamInfo.DisplayName(Team.Red).Length, 1, 16);
            Assert.InRange(TeamInfo.DisplayName(Team.Blue).Length, 1, 16);
        }
    }
}
