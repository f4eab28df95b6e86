/*
 * Checks three infrastructure services without running frames. Localization is tested across
 * Turkish and English tables, the logger through its minimum-level filter, and the loopback
 * network session through host, leave and a failed join. Log output is captured by hooking
 * Debug.LogWritten only around the calls. The handler is unhooked in finally, so a failed
 * assertion cannot leave it attached.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Logging;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Domain.Localization;
using JALMENIA.Infrastructure.Localization;
using JALMENIA.Infrastructure.Logging;
using JALMENIA.Infrastructure.Net;
using JALMENIA.Tests.Support;
using UnityEngine;
using Xunit;

namespace JALMENIA.Tests.Infrastructure
{
    public class ServicesTests
    {
        /// <summary>
        /// Builds a one-entry table for a locale; locale and entries are private serialized fields,
        /// so both go through Serialized.Set, which returns the same table.
        /// </summary>
        private static LocalizationTable Table(LocaleCode locale, string key, string value)
        {
            var table = ScriptableObject.CreateInstance<LocalizationTable>();
            Serialized.Set(table, "locale", locale);
            var entries = new List<LocalizationTable.Entry> { new LocalizationTable.Entry { key = key, value = value } };
            return Serialized.Set(table, "entries", entries);
        }

        [Fact]
        public void Localization_follows_the_locale_formats_and_leaves_missing_keys_empty()
        {
            var loc = new UnityLocalizationService(new[]
            {
                Table(LocaleCode.TR, "hud.prompt.talk_to", "{0} ile konuş"),
                Table(LocaleCode.EN, "hud.prompt.talk_to", "Talk to {0}"),
            }, LocaleCode.TR);
            LocaleCode? raised = null;
            loc.OnLocaleChanged += c => raised = c;

            // Get formats the stored pattern with its arguments, so {0} becomes the given name.
            Assert.Equal("Sabri ile konuş", loc.Get("hud.prompt.talk_to", "Sabri"));
            // SetLocale raises OnLocaleChanged with the new code and switches later lookups to the
            // EN table.
            loc.SetLocale(LocaleCode.EN);
            Assert.Equal(LocaleCode.EN, raised);
            Assert.Equal("Talk to Sabri", loc.Get("hud.prompt.talk_to", "Sabri"));
            // Empty is what both fallback styles (CoopMenu's and the level scripts') test for.
            Assert.Equal("", loc.Get("menu.play"));
        }

        [Fact]
        public void Logging_passes_only_levels_at_or_above_the_minimum()
        {
            var logger = new UnityLoggingService(LogLevel.Info);
            var lines = new List<(LogType, string)>();
            // Only lines with the test's bracketed prefix are kept, so other logging in the
            // process cannot disturb the list.
            void Record(LogType t, string m) { if (m.StartsWith("[LogTest]")) lines.Add((t, m)); }
            Debug.LogWritten += Record;
            try
            {
                logger.Log(LogLevel.Debug, "LogTest", "hidden");
                logger.Log(LogLevel.Info, "LogTest", "shown");
                logger.Log(LogLevel.Critical, "LogTest", "bad");
            }
            finally
            {
                Debug.LogWritten -= Record;
            }
            Assert.False(logger.IsEnabled(LogLevel.Debug));
            // With minimum Info, Debug is dropped, Info goes out as a normal log and Critical as
            // an error, each prefixed with its category in brackets.
            Assert.Equal(new[] { (LogType.Log, "[LogTest] shown"), (LogType.Error, "[LogTest] bad") }, lines);
        }

        [Fact]
        public async Task Loopback_session_hosts_fails_to_join_and_leaves()
        {
            var session = new LocalLoopbackSessionService();
            var states = new List<NetworkSessionState>();
            string error = null;
            session.StateChanged += states.Add;
            session.ErrorRaised += e => error = e;

            // Hosting raises Connecting then Lobby, and sets the host role and a valid code.
            PartyCode code = await session.HostAsync();
            Assert.True(code.IsValid);
            Assert.Equal(code, session.CurrentCode);
            Assert.Equal(NetworkRole.Host, session.Role);
            Assert.Equal(new[] { NetworkSessionState.Connecting, NetworkSessionState.Lobby }, states);
            session.SetLocalTeam(Team.Blue);
            session.RequestStartMatch();
            Assert.Equal(Team.Blue, session.LocalTeam);
            Assert.True(session.StartRequested);

            // Leaving returns to Offline, clears the role and invalidates the code.
            await session.LeaveAsync();
            Assert.Equal(NetworkSessionState.Offline, session.State);
            Assert.Equal(NetworkRole.None, session.Role);
            Assert.False(session.CurrentCode.IsValid);

            PartyCode.TryParse("123456", out var other);
            // Joining with a well-formed code fails on the loopback session: it returns false,
            // raises an error message and ends in Failed.
            Assert.False(await session.JoinAsync(other));
            Assert.NotNull(error);
            Assert.Equal(NetworkSessionState.Failed, session.State);
        }
    }
}
