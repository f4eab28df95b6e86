/*
 * Runs four combat scenarios on the stepped engine loop: a pooled balloon throw, a water gun
 * picked up, fired and refilled, a match round with spectating and respawn, and a bot choosing its
 * target by team. Each test builds its scene from the CombatScene helpers, then advances time with
 * Step or RunFor, so every assert depends on the frame and second counts chosen. xUnit makes a new
 * instance for each test, so the constructor resets the loop and the static TestScope.Setup before
 * every one.
 */
using JALMENIA.Core.Bots;
using JALMENIA.Core.Match;
using JALMENIA.Core.Time;
using JALMENIA.Domain.Bots;
using JALMENIA.Domain.Combat;
using JALMENIA.Infrastructure.Time;
using JALMENIA.Presentation.Bots;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.HUD;
using JALMENIA.Presentation.Level;
using JALMENIA.Services.Combat;
using JALMENIA.Services.Match;
using UnityEngine;
using VContainer;
using Xunit;
using static JALMENIA.Presentation.Tests.Combat.CombatScene;
using static JALMENIA.Tests.Support.Serialized;

namespace JALMENIA.Presentation.Tests.Combat
{
    public class CombatTests
    {
        public CombatTests()
        {
            EngineLoop.Reset();
            TestScope.Setup = null;
        }

        /// <summary>
        /// Wires the controller by hand: Construct receives the input, ammo service and network
        /// fake, and SetOwner ties it to the owner's transform and the same FakeInput, so flags set
        /// on that input reach it.
        /// </summary>
        private static ThrowController Weapons(GameObject owner, FakeInput input, ThrowableService throwables, FakeNet net)
        {
            var tc = new GameObject("Weapons").AddComponent<ThrowController>();
            tc.Construct(input, throwables, net, null);
            tc.SetOwner(owner.transform, input);
            return tc;
        }

        [Fact]
        public void A_thrown_balloon_soaks_the_targets_in_its_splash_radius_but_not_the_thrower()
        {
            Floor();
            // With zero yaw the thrower faces +z; the near target stands straight ahead at z 16.5
            // and the far one 6 m to its side.
            var thrower = Body("Thrower", Vector3.zero);
            var near = Body("Near", new Vector3(0f, 0f, 16.5f)).GetComponent<PlayerWetness>();
            var far = Body("Far", new Vector3(6f, 0f, 16.5f)).GetComponent<PlayerWetness>();
            var balloon = ThrowableDefinition.WaterBalloon();
            // The projectile starts inactive in the scene with its definition set; the test
            // expects the throw to use this object, so its activeSelf shows both the launch and
            // the return to the pool.
            var pooled = new GameObject("Balloon");
            Set(pooled.AddComponent<ThrowableProjectile>(), "definition", balloon);
            pooled.SetActive(false);
            var catalog = ThrowableCatalog.Defaults();
            catalog.SetWeapons(new[] { balloon });
            var input = new FakeInput();
            var net = new FakeNet();
            var throwables = new ThrowableService(catalog, new UnityGameClock());
            Weapons(thrower, input, throwables, net);

            Step(2);                                   // released once: armed
            // The press comes only after the armed frames, and this single frame must give exactly
            // one throw: one ammo spent and one broadcast.
            input.Action1Pressed = true;
            Step(1);
            Assert.True(pooled.activeSelf);
            Assert.Equal(balloon.MaxAmmo - 1, throwables.CurrentAmmo);
            Assert.Equal(1, net.Broadcasts);
            EngineLoop.RunFor(2f);

            Assert.False(pooled.activeSelf);           // burst and back in the pool
            // Wetness01 is the amount over 100, so the hit must fall between WetnessAmount times
            // SplashMinFraction and the full WetnessAmount, both divided by 100.
            Assert.InRange(near.Wetness01, balloon.WetnessAmount * balloon.SplashMinFraction / 100f, balloon.WetnessAmount / 100f);
            Assert.Equal(0f, far.Wetness01);
            Assert.Equal(0f, thrower.GetComponent<PlayerWetness>().Wetness01);
            Assert.NotNull(GameObject.Find("WaterSplat"));
        }

        [Fact]
        public void A_water_gun_is_picked_up_fired_until_the_target_is_soaked_and_refilled_in_the_pool()
        {
            Floor();
            var player = Body("Player", Vector3.zero);
            var target = Body("Target", new Vector3(0f, 0f, 10f)).GetComponent<PlayerWetness>();
            // The 1×2×1 pickup box at the origin overlaps the player's capsule, so the player
            // takes it within three frames without moving.
            var pickup = new GameObject("GunPickup");
            pickup.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            Set(pickup.AddComponent<WaterGunPickup>(), "kind", WaterGunKind.Pistol);
            var input = new FakeInput();
            var tc = Weapons(player, input, new ThrowableService(ThrowableCatalog.Defaults(), new UnityGameClock()), new FakeNet());

            Step(3);
            Assert.True(tc.HasWaterGun);
            Assert.Equal(WaterGunKind.Pistol, tc.CurrentGunKind);
            Assert.False(pickup.activeSelf);           // taken

            input.Action1Held = true;
            // Fire is held one frame at a time until the target soaks, capped at 300 frames so
            // that a miss fails the assert rather than looping without end.
            for (int i = 0; i < 300 && !target.IsSoaked; i++) Step(1);
            input.Action1Held = false;
            Assert.True(target.IsSoaked);
            int left = tc.WaterAmmo;
            // At least two shots must have been spent, and ammo must not drop below zero.
            Assert.InRange(left, 0, tc.WaterAmmoMax - 2);
            var reticle = GameObject.Find("ReticleQuad").GetComponent<MeshRenderer>();
            Assert.True(reticle.enabled);              // the gun's crosshair sits on the target

            // A 4×4×2 water volume is placed around the standing player; after 60 frames the
            // player must be protected and the gun full again.
            var pool = new GameObject("Pool");
            pool.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 4f);
            pool.AddComponent<WaterVolume>();
            Step(60);
            Assert.True(player.GetComponent<PlayerWetness>().IsProtected);
            Assert.Equal(tc.WaterAmmoMax, tc.WaterAmmo);
        }

        [Fact]
        public void A_soaked_offline_player_is_out_and_spectates_a_teammate_until_the_next_round_starts_at_the_team_spawns()
        {
            // Registers a clock and MatchService as an entry point exposed as IMatchService; it
            // must be set before the scope component is added, because the container is resolved
            // right after.
            TestScope.Setup = b =>
            {
                b.RegisterInstance<IGameClock>(new UnityGameClock());
                b.RegisterEntryPoint<MatchService>(Lifetime.Singleton).As<IMatchService>();
            };
            new GameObject("Scope").AddComponent<TestScope>();
            var match = Object.FindFirstObjectByType<TestScope>().Container.Resolve<IMatchService>();
            var arena = new GameObject("Arena");
            Set(arena.AddComponent<ArenaRoot>(), "id", ArenaId.PoolDay);
            // worldPositionStays true keeps the floor at y −0.5 as it becomes part of the arena.
            Floor().transform.SetParent(arena.transform, true);
            ArenaRoot.Apply(ArenaId.PoolDay);
            new GameObject("Rounds").AddComponent<RoundSpawnDirector>();
            new GameObject("HUD").AddComponent<GameHUD>();
            MatchParticipant Join(string name, Team team, Vector3 at)
            {
                var p = Body(name, at).AddComponent<MatchParticipant>();
                p.SetName(name);
                p.SetTeam(team);
                return p;
            }
            var ada = Join("Ada", Team.Red, Vector3.zero);
            var cy = Join("Cy", Team.Red, new Vector3(5f, 0f, 0f));
            var bo = Join("Bo", Team.Blue, new Vector3(0f, 0f, 12f));
            var camGo = new GameObject("Camera");
            camGo.AddComponent<UnityEngine.Camera>();
            var cam = camGo.AddComponent<SimpleFollowCamera>();
            cam.SetTarget(ada.transform);
            // Runs through the lobby auto-start and the countdown with 1.5 s to spare, so the
            // match must be Active by then.
            EngineLoop.RunFor(MatchService.LobbyAutoStartSeconds + MatchService.CountdownSeconds + 1.5f);
            Assert.Equal(MatchState.Active, match.State);

            // A 500 splash soaks the player outright; the player must be out within thirty frames.
            ada.GetComponent<PlayerWetness>().Splash(500f, false);
            Step(30);
            Assert.False(ada.IsActivePlayer);
            Assert.True(ada.GetComponent<Rigidbody>().isKinematic);
            // The body root has no renderer of its own, so this finds the Visuals capsule,
            // inactive or not.
            Assert.False(ada.GetComponentInChildren<MeshRenderer>(true).enabled);
            Assert.True(cam.IsSpectating);
            Assert.True(Vector3.Distance(cam.transform.position, cy.transform.position) < 2f);   // a teammate first
            Assert.Contains("←   Cy   →", UnityEngine.UI.ScreenText.Dump());                          // named on the spectate banner

            cy.GetComponent<PlayerWetness>().Splash(500f, false);                                // red is out: round over
            // Waits out the round-over hold and the next countdown plus 0.5 s; by then a new round
            // must be Active with the soaked player restored.
            EngineLoop.RunFor(MatchService.RoundOverHoldSeconds + MatchService.CountdownSeconds + 0.5f);
            Assert.Equal(MatchState.Active, match.State);
            Assert.True(ada.IsActivePlayer);
            Assert.False(cam.IsSpectating);
            Assert.Equal(ada.transform, cam.Target);
            Assert.True(ada.GetComponentInChildren<MeshRenderer>(true).enabled);
            Assert.False(ada.GetComponent<Rigidbody>().isKinematic);
            // Spawns are checked by side: both red players beyond x 8 and the blue one below x −8,
            // all within the 80 m floor.
            Assert.True(ada.transform.position.x > 8f && cy.transform.position.x > 8f);     // red's half of the arena
            Assert.True(bo.transform.position.x < -8f);
        }

        [Fact]
        public void A_bot_finds_an_enemy_in_sight_and_fires_at_it_but_never_at_a_teammate()
        {
            new GameObject("Scope").AddComponent<TestScope>();   // no match service: always in play
            Floor();
            var bot = Body("Bot", Vector3.zero);
            var self = bot.AddComponent<MatchParticipant>();
            self.SetTeam(Team.Blue);
            bot.AddComponent<BotBrain>().Configure(BotProfile.Preset(BotDifficulty.Hard));
            // The teammate stands 6 m behind the bot and the enemy 8 m in front; after three
            // seconds only the enemy may be wet.
            var mate = Body("Mate", new Vector3(0f, 0f, -6f));
            mate.AddComponent<MatchParticipant>().SetTeam(Team.Blue);
            var enemy = Body("Enemy", new Vector3(0f, 0f, 8f));
            enemy.AddComponent<MatchParticipant>().SetTeam(Team.Red);

            EngineLoop.RunFor(3f);

            Assert.True(enemy.GetComponent<PlayerWetness>().Wetness01 > 0f);
            Assert.Equal(0f, mate.GetComponent<PlayerWetness>().Wetness01);
        }
    }
}
