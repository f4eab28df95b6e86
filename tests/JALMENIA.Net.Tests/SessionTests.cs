/*
 * Exercises FusionNetworkSessionService in a built NetScene: hosting and its code, state changes
 * and spawned avatars, leaving, reconnecting after a lost connection, and the errors from a
 * malformed code and a full session. Each test subscribes to StateChanged or ErrorRaised just
 * before the step under test, so the recorded list holds only that step's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Net.Fusion;
using JALMENIA.Net.Tests.Support;
using UnityEngine;
using Xunit;

namespace JALMENIA.Net.Tests
{
    public class SessionTests
    {
        [Fact]
        public async Task HostingGivesACodeSpawnsAvatarMatchAndBotsAndGoesInGame()
        {
            var scene = NetScene.Build(blueBots: 2, redBots: 1);
            var states = new List<NetworkSessionState>();
            scene.Session.StateChanged += states.Add;

            PartyCode code = await scene.Session.HostAsync();

            Assert.Matches("^[0-9]{6}$", code.Value);
            Assert.Equal(code, scene.Session.CurrentCode);
            // Hosting goes from Connecting straight to InGame, with no other state in between.
            Assert.Equal(new[] { NetworkSessionState.Connecting, NetworkSessionState.InGame }, states);
            Assert.Equal(NetworkRole.Host, scene.Session.Role);
            Assert.NotNull(NetworkMatchController.Instance);

            // Each avatar stands on its team's half of the arena: red beyond the centre line (x 40), blue before it.
            var local = NetworkedPlayerAvatar.All.Single(a => a.IsLocalPlayer);
            Assert.Equal((1, "P1", Team.Red), (local.PlayerId, local.Nick, local.Team));
            var bots = NetworkedPlayerAvatar.All.Where(a => !a.IsLocalPlayer).ToList();
            // Bot ids start at 1001 and follow the team counts, blue bots first and then red,
            // while the host is player 1 on red.
            Assert.Equal(new[] { (1001, "BOT Şimşek", Team.Blue), (1002, "BOT Roket", Team.Blue), (1003, "BOT Turbo", Team.Red) },
                bots.Select(a => (a.PlayerId, a.Nick, a.Team)));
            Assert.All(NetworkedPlayerAvatar.All, a => Assert.Equal(a.Team == Team.Red, a.transform.position.x > NetScene.ArenaSpawn.x));
        }

        [Fact]
        public async Task LeavingShutsTheSessionDownAndReturnsToOffline()
        {
            var scene = NetScene.Build(blueBots: 1, redBots: 0);
            await scene.Session.HostAsync();

            await scene.Session.LeaveAsync();
            EngineLoop.Step();

            Assert.Equal(NetworkSessionState.Offline, scene.Session.State);
            Assert.Equal(NetworkRole.None, scene.Session.Role);
            Assert.False(scene.Session.CurrentCode.IsValid);
            Assert.Empty(NetworkedPlayerAvatar.All);
            Assert.Null(NetworkMatchController.Instance);
        }

        [Fact]
        public async Task ALostConnectionReconnectsToTheSessionAndRespawnsTheAvatar()
        {
            var scene = NetScene.Build(blueBots: 0, redBots: 0);
            PartyCode code = await scene.Session.HostAsync();
            var states = new List<NetworkSessionState>();
            // Subscribing after hosting leaves the hosting states out of the list.
            scene.Session.StateChanged += states.Add;

            scene.Session.GetComponent<global::Fusion.NetworkRunner>().Disconnect();
            // The first attempt waits 1.5 s of real time.
            for (var end = DateTime.UtcNow.AddSeconds(5); scene.Session.State != NetworkSessionState.InGame && DateTime.UtcNow < end; Thread.Sleep(20))
                EngineLoop.Step();

            Assert.Equal(new[] { NetworkSessionState.Reconnecting, NetworkSessionState.Connecting, NetworkSessionState.InGame }, states);
            // The reconnect rejoins under the same code and spawns exactly one local avatar again.
            Assert.Equal(code, scene.Session.CurrentCode);
            Assert.Single(NetworkedPlayerAvatar.All, a => a.IsLocalPlayer);
        }

        [Fact]
        public async Task AWrongCodeAndAFailedStartReportTheirErrors()
        {
            var scene = NetScene.Build(blueBots: 0, redBots: 0, maxPlayers: 1);
            var errors = new List<string>();
            scene.Session.ErrorRaised += errors.Add;

            // "12a45" has a letter and only five characters, so parsing fails, and the unparsed
            // value is what JoinAsync receives and rejects.
            PartyCode.TryParse("12a45", out var wrong);
            Assert.False(await scene.Session.JoinAsync(wrong));

            var code = await scene.Session.HostAsync();
            var guest = new GameObject("GuestRoot").AddComponent<FusionNetworkSessionService>();
            // The guest needs the avatar prefab a scene would give it, so it is copied from the
            // host's private field.
            NetScene.Set(guest, "playerPrefab", NetScene.Get(scene.Session, "playerPrefab"));
            guest.ErrorRaised += errors.Add;
            // With maxPlayers at 1, the host alone fills the session, so the guest's join fails as
            // full and the guest ends in Failed.
            Assert.False(await guest.JoinAsync(code));

            Assert.Equal(new[] { "Invalid party code.", $"Connection failed: GameIsFull — Session '{code.Value}' is full." }, errors);
            Assert.Equal(NetworkSessionState.Failed, guest.State);
        }
    }
}
