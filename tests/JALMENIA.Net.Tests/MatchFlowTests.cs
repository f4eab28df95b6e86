/*
 * Plays one networked round as host against a single blue bot. It follows NetworkMatchController's
 * phase and the match service from lobby through countdown, play and round end, then back to the
 * lobby.
 */
using System.Linq;
using System.Threading.Tasks;
using JALMENIA.Core.Match;
using JALMENIA.Net.Fusion;
using JALMENIA.Net.Tests.Support;
using UnityEngine;
using Xunit;

namespace JALMENIA.Net.Tests
{
    public class MatchFlowTests
    {
        [Fact]
        public async Task TheHostStartsARoundThatEndsWhenATeamIsOutThenTooFewPlayersGoBackToLobby()
        {
            var scene = NetScene.Build(blueBots: 1, redBots: 0);
            await scene.Session.HostAsync();
            var match = NetworkMatchController.Instance;
            var local = NetworkedPlayerAvatar.All.Single(a => a.IsLocalPlayer);
            var bot = NetworkedPlayerAvatar.All.Single(a => !a.IsLocalPlayer);
            EngineLoop.Step();
            Assert.Equal(MatchState.Lobby, match.Phase);

            scene.Session.RequestStartMatch();
            EngineLoop.Step();
            Assert.Equal(MatchState.Countdown, match.Phase);
            // 10.1 s covers the countdown with a tenth of a second to spare.
            EngineLoop.RunFor(10.1f);
            Assert.Equal(MatchState.Active, match.Phase);

            // The host's player is red, so marking it out leaves only blue and gives blue the
            // round, 1 to 0.
            local.MarkOut();
            EngineLoop.RunFor(1.1f);
            Assert.Equal(MatchState.RoundOver, match.Phase);
            Assert.Equal((Team.Blue, 1, 0), (scene.Match.WinningTeam, scene.Match.GetTeamRoundWins(Team.Blue), scene.Match.GetTeamRoundWins(Team.Red)));
            Assert.Equal(TeamInfo.DisplayName(Team.Blue), scene.Match.WinnerName);

            // Despawning the only bot leaves too few players, so after the round-over pause both
            // the controller and the match service return to the lobby.
            bot.Runner.Despawn(bot.Object);
            EngineLoop.RunFor(4.1f);
            Assert.Equal(MatchState.Lobby, match.Phase);
            Assert.Equal(MatchState.Lobby, scene.Match.State);
        }
    }
}
