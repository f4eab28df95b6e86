/*
 * Builds a small online scene in code for the network tests: a VContainer scope with the services
 * the avatar's components need, a pool-day arena with a spawn point and a floor, inactive avatar
 * and match prefabs, and the Fusion session service pointed at them. Private serialized fields are
 * filled by reflection, as a scene file would fill them, and one engine step lets the new objects
 * start before tests use them.
 */
using System.Reflection;
using Fusion;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Input;
using JALMENIA.Core.Match;
using JALMENIA.Core.Time;
using JALMENIA.Domain.Audio;
using JALMENIA.Infrastructure.Audio;
using JALMENIA.Infrastructure.Input;
using JALMENIA.Infrastructure.Time;
using JALMENIA.Net.Fusion;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Level;
using JALMENIA.Services.Match;
using JALMENIA.Services.Movement;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALMENIA.Net.Tests.Support
{
    /// <summary>The scope the avatar's components are injected from, registered as the game's scope does.</summary>
    public sealed class NetTestScope : LifetimeScope
    {
        /// <summary>
        /// Registers only the clock, input, audio and match services as singletons; input and match
        /// are entry points, so VContainer also drives their lifecycle callbacks.
        /// </summary>
        protected override void Configure(IContainerBuilder builder)
        {
            builder.Register<IGameClock, UnityGameClock>(Lifetime.Singleton);
            builder.RegisterEntryPoint<UnityInputService>(Lifetime.Singleton).As<IInputService>();
            // The audio service gets a fresh, empty cue profile made at run time.
            builder.Register<IAudioService>(_ => new UnityAudioService(ScriptableObject.CreateInstance<AudioCueProfile>()), Lifetime.Singleton);
            builder.RegisterEntryPoint<MatchService>(Lifetime.Singleton).As<IMatchService>();
        }
    }

    /// <summary>
    /// The online part of the game's scene: the scope, an arena, and the network root with the session
    /// service and its avatar and match prefabs (kept under an inactive holder, as prefab assets are).
    /// </summary>
    public sealed class NetScene
    {
        /// <summary>
        /// Its x of 40 is also the centre line the tests measure the team halves from.
        /// </summary>
        public static readonly Vector3 ArenaSpawn = new Vector3(40f, 1f, 40f);

        public FusionNetworkSessionService Session;
        public LifetimeScope Scope;
        public IMatchService Match => Scope.Container.Resolve<IMatchService>();

        public static NetScene Build(int blueBots, int redBots, int maxPlayers = 4)
        {
            EngineLoop.Reset();
            PlayerPrefs.DeleteAll();
            // The game reads the bot counts from these keys, after DeleteAll has cleared anything
            // an earlier test saved.
            PlayerPrefs.SetInt("sa_bot_count_blue", blueBots);
            PlayerPrefs.SetInt("sa_bot_count_red", redBots);
            // A fixed seed keeps random choices the same on every run.
            Random.InitState(7);

            var scene = new NetScene();
            scene.Scope = new GameObject("Scope").AddComponent<NetTestScope>();

            var arena = new GameObject("Arena_PoolDay").AddComponent<ArenaRoot>();
            var spawn = new GameObject("Spawn").transform;
            spawn.SetParent(arena.transform);
            spawn.position = ArenaSpawn;
            Set(arena, "id", ArenaId.PoolDay);
            Set(arena, "spawnPoint", spawn);
            var floor = new GameObject("Floor");
            floor.transform.SetParent(arena.transform);
            // The floor's centre sits 1.5 below the spawn and the floor is 1 unit thick, so its
            // top is at y 0, one unit under the spawn. At 60 wide it spans x and z from 10 to 70,
            // covering both team halves.
            floor.transform.position = ArenaSpawn + new Vector3(0f, -1.5f, 0f);
            floor.AddComponent<BoxCollider>().size = new Vector3(60f, 1f, 60f);

            var prefabs = new GameObject("Prefabs");
            // The holder is inactive, so the prefab objects stay dormant like prefab assets.
            prefabs.SetActive(false);
            var avatar = new GameObject("NetworkPlayer");
            avatar.transform.SetParent(prefabs.transform);
            avatar.AddComponent<Rigidbody>();
            avatar.AddComponent<CapsuleCollider>();
            var playerObject = avatar.AddComponent<NetworkObject>();
            avatar.AddComponent<NetworkedPlayerAvatar>();
            avatar.AddComponent<NetworkTransform>();
            avatar.AddComponent<PlayerWetness>();
            avatar.AddComponent<MovementService>();
            var match = new GameObject("NetworkMatch");
            match.transform.SetParent(prefabs.transform);
            var matchObject = match.AddComponent<NetworkObject>();
            match.AddComponent<NetworkMatchController>();

            scene.Session = new GameObject("NetworkRoot").AddComponent<FusionNetworkSessionService>();
            Set(scene.Session, "playerPrefab", playerObject);
            Set(scene.Session, "matchPrefab", matchObject);
            Set(scene.Session, "maxPlayers", maxPlayers);
            EngineLoop.Step();
            return scene;
        }

        /// <summary>Sets a serialized field as a scene file would.</summary>
        public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

        public static object Get(object target, string field) => Field(target, field).GetValue(target);

        private static FieldInfo Field(object target, string field)
        {
            FieldInfo f = null;
            // GetField with NonPublic doesn't return private fields declared on a base class, so
            // each base type is searched in turn; a name found nowhere gives null, and Set or Get
            // then throws.
            for (var t = target.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return f;
        }
    }
}
