// The game's scene, as the scene file would hold it: the objects, their components and the serialized
// fields the scene sets. The Unity player loads it at start and on every reload; here the host builds it.
using System;
using System.Collections.Generic;
using System.Reflection;
using Fusion;
using JALMENIA.Bootstrap;
using JALMENIA.Bootstrap.Coop;
using JALMENIA.Domain.Audio;
using JALMENIA.Domain.Combat;
using JALMENIA.Net.Fusion;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.HUD;
using JALMENIA.Presentation.Level;
using JALMENIA.Services.Movement;
using UnityEngine;

namespace JALMENIA.Player
{
    public static class GameScene
    {
        /// <summary>Projectiles of each kind kept in the scene for ThrowController's pool.</summary>
        private const int ProjectilesPerKind = 6;

        /// <summary>
        /// Builds the scene. Without a network root (<paramref name="withNetwork"/> false) the scope falls back
        /// to the local loopback session.
        /// </summary>
        public static GameLifetimeScope Build(bool withNetwork = true)
        {
            var roots = new List<GameObject>();
            GameObject Root(string name)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                roots.Add(go);
                return go;
            }

            // The arenas: one root per ArenaId, each with a floor, two team halves and a spawn point.
            GameObject poolDay = BuildArena(Root, ArenaId.PoolDay, new Vector3(0f, 0f, 0f), 30f, 20f);
            BuildArena(Root, ArenaId.PentagonPlayground, new Vector3(200f, 0f, 0f), 36f, 24f);
            StoryLevel.Build(Root);

            GameObject player = BuildCharacter(Root("Player"));
            player.tag = "Player";
            player.transform.position = new Vector3(0f, 0.1f, -8f);
            player.AddComponent<PlayerWetness>();
            player.AddComponent<ThrowController>();
            player.AddComponent<PlayerRespawnController>();
            player.AddComponent<PlayerBreathController>();
            player.AddComponent<PlayerRideController>();

            var cameraGo = Root("Main Camera");
            cameraGo.tag = "MainCamera";
            cameraGo.AddComponent<UnityEngine.Camera>();
            cameraGo.AddComponent<AudioListener>();
            var follow = cameraGo.AddComponent<SimpleFollowCamera>();
            Set(follow, "target", player.transform);
            cameraGo.AddComponent<SpeedFeedback>();

            // Pooled projectiles, inactive until thrown.
            for (int i = 0; i < ProjectilesPerKind; i++)
            {
                BuildProjectile(ThrowableDefinition.Snowball(), i);
                BuildProjectile(ThrowableDefinition.WaterBalloon(), i);
            }

            // A water gun a few steps in front of the pool day spawn.
            var gun = new GameObject("WaterGunPickup");
            gun.transform.SetParent(poolDay.transform, false);
            gun.transform.localPosition = new Vector3(8.5f, 0.5f, 0f);
            gun.AddComponent<BoxCollider>().isTrigger = true;
            gun.AddComponent<WaterGunPickup>();

            // Templates (prefabs) sit under an inactive root so they never run; Instantiate makes live copies.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject bot = BuildCharacter(new GameObject("BotTemplate"));
            bot.transform.SetParent(prefabs.transform, false);

            var coop = Root("CoopManager").AddComponent<CoopManager>();
            Set(coop, "player1", player);
            Set(coop, "player1Camera", cameraGo);
            Set(coop, "player2Prefab", bot);
            var menu = Root("CoopMenu").AddComponent<CoopMenu>();
            Set(menu, "coopManager", coop);
            Root("PauseMenu").AddComponent<PauseMenu>();

            if (withNetwork)
            {
                GameObject avatar = BuildCharacter(new GameObject("NetworkPlayer"));
                avatar.transform.SetParent(prefabs.transform, false);
                avatar.AddComponent<NetworkObject>();
                avatar.AddComponent<NetworkTransform>();
                avatar.AddComponent<PlayerWetness>();
                avatar.AddComponent<NetworkedPlayerAvatar>();
                var match = new GameObject("NetworkMatch");
                match.transform.SetParent(prefabs.transform, false);
                match.AddComponent<NetworkObject>();
                match.AddComponent<NetworkMatchController>();

                var session = Root("NetworkRoot").AddComponent<FusionNetworkSessionService>();
                Set(session, "playerPrefab", avatar.GetComponent<NetworkObject>());
                Set(session, "matchPrefab", match.GetComponent<NetworkObject>());
            }

            var scope = Root("GameLifetimeScope").AddComponent<GameLifetimeScope>();
            Set(scope, "audioCueProfile", ScriptableObject.CreateInstance<AudioCueProfile>());
            Set(scope, "localizationTables", new[] { StoryLevel.Table() });

            // Loaded: every object wakes up, the scope last, since its Awake builds the container from the
            // components the scene holds.
            foreach (GameObject root in roots) root.SetActive(true);
            return scope;
        }

        private static GameObject BuildCharacter(GameObject go)
        {
            var rb = go.AddComponent<Rigidbody>();
            rb.constraints = RigidbodyConstraints.FreezeRotation;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 0.9f, 0f);
            capsule.height = 1.8f;
            capsule.radius = 0.35f;
            go.AddComponent<MovementService>();
            var visuals = new GameObject("Visuals");
            visuals.transform.SetParent(go.transform, false);
            return go;
        }

        private static GameObject BuildArena(Func<string, GameObject> newRoot, ArenaId id, Vector3 centre, float length, float width)
        {
            var root = newRoot($"Arena_{id}");
            root.transform.position = centre;
            var arena = root.AddComponent<ArenaRoot>();
            Set(arena, "id", id);

            var floor = new GameObject("Floor");
            floor.transform.SetParent(root.transform, false);
            floor.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            floor.AddComponent<BoxCollider>().size = new Vector3(length, 1f, width);

            // The two team halves along the long axis: red on +x, blue on -x.
            foreach (var (half, sign) in new[] { ("RedHalf", 1f), ("BlueHalf", -1f) })
            {
                var h = new GameObject(half);
                h.transform.SetParent(root.transform, false);
                h.transform.localPosition = new Vector3(sign * length / 4f, 0f, 0f);
            }

            var spawn = new GameObject("SpawnPoint");
            spawn.transform.SetParent(root.transform, false);
            spawn.transform.localPosition = new Vector3(length / 2f - 3f, 0.1f, 0f);
            Set(arena, "spawnPoint", spawn.transform);
            return root;
        }

        private static void BuildProjectile(ThrowableDefinition definition, int index)
        {
            // Kept inactive in the scene: the pool wakes it when thrown.
            var go = new GameObject($"{definition.Id}_{index}");
            go.SetActive(false);
            go.AddComponent<SphereCollider>().isTrigger = true;
            var projectile = go.AddComponent<ThrowableProjectile>();
            Set(projectile, "definition", definition);
        }

        /// <summary>Sets a serialized field, as the scene file does when it is loaded.</summary>
        public static void Set(object target, string field, object value)
        {
            FieldInfo f = null;
            for (Type t = target.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) throw new MissingFieldException(target.GetType().Name, field);
            f.SetValue(target, value);
        }
    }
}
