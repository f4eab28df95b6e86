// The game's scene, as the scene file would hold it: the objects, their components and the serialized
// fields the scene sets. The Unity player loads it at start and on every reload; here the host builds it.
using System;
using System.Collections.Generic;
using System.Reflection;
using Fusion;
using JALMENIA.Bootstrap;
using JALMENIA.Bootstrap.Coop;
using JALMENIA.Core.Audio;
using JALMENIA.Domain.Audio;
using JALMENIA.Domain.Characters;
using JALMENIA.Domain.Combat;
using JALMENIA.Net.Fusion;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.Character;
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

            // The arenas: one root per ArenaId, each with a floor, two team halves, a spawn point and a death
            // plane under it.
            GameObject poolDay = BuildArena(Root, ArenaId.PoolDay, new Vector3(0f, 0f, 0f), 30f, 20f);
            GameObject playground = BuildArena(Root, ArenaId.PentagonPlayground, new Vector3(200f, 0f, 0f), 36f, 24f);

            // POOL DAY: the pool in the middle (water up to y 2) with two floats, a current across the blue half,
            // and a water gun of each kind a few steps in front of the spawn.
            Piece<WaterVolume>(poolDay, "Pool", new Vector3(0f, 1f, 0f), new Vector3(6f, 2f, 8f)).ConfigureSurfaceY(2f);
            Piece<PoolFloatBob>(poolDay, "PoolFloat", new Vector3(-1.5f, 2f, 2.5f), new Vector3(1.2f, 0.3f, 1.2f));
            Piece<PoolFloatBob>(poolDay, "PoolFloat", new Vector3(1.5f, 2f, -2.5f), new Vector3(1.2f, 0.3f, 1.2f));
            Piece<WaterCurrentVolume>(poolDay, "WaterCurrent", new Vector3(-7f, 0.5f, 0f), new Vector3(2f, 1f, 12f));
            foreach (var (kind, z) in new[] { (WaterGunKind.Pistol, -3f), (WaterGunKind.Rifle, 0f), (WaterGunKind.Sniper, 3f) })
                Set(Piece<WaterGunPickup>(poolDay, "WaterGunPickup", new Vector3(8.5f, 0.5f, z), Vector3.one), "kind", kind);

            // PENTAGON PLAYGROUND: a speed strip in front of the spawn, a bounce pad in the middle, a confetti
            // cannon on the blue half and a dry dance floor beside the middle.
            Piece<SpeedStrip>(playground, "SpeedStrip", new Vector3(8f, 0.5f, 0f), new Vector3(6f, 1f, 3f));
            Piece<BouncePlatform>(playground, "BouncePlatform", new Vector3(0f, 0.25f, 0f), new Vector3(2f, 0.5f, 2f));
            Piece<ConfettiCannon>(playground, "ConfettiCannon", new Vector3(-8f, 0.5f, 0f), new Vector3(2f, 1f, 2f));
            Piece<DryZone>(playground, "DryZone", new Vector3(0f, 1f, 7f), new Vector3(4f, 2f, 3f)).GetComponent<Collider>().isTrigger = true;
            StoryLevel.Build(Root);

            GameObject player = BuildCharacter(Root("Player"));
            player.tag = "Player";
            player.transform.position = new Vector3(0f, 0.1f, -8f);
            player.AddComponent<PlayerWetness>();
            player.AddComponent<ThrowController>();
            player.AddComponent<PlayerRespawnController>();
            player.AddComponent<PlayerBreathController>();
            player.AddComponent<DebugMovementOverlay>();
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

            // Templates (prefabs) sit under an inactive root so they never run; Instantiate makes live copies.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject Template(string name)
            {
                var go = new GameObject(name);
                go.transform.SetParent(prefabs.transform, false);
                return go;
            }
            GameObject bot = BuildCharacter(Template("BotTemplate"));

            var coop = Root("CoopManager").AddComponent<CoopManager>();
            Set(coop, "player1", player);
            Set(coop, "player1Camera", cameraGo);
            Set(coop, "player2Prefab", bot);
            var menu = Root("CoopMenu").AddComponent<CoopMenu>();
            Set(menu, "coopManager", coop);
            Root("PauseMenu").AddComponent<PauseMenu>();

            if (withNetwork)
            {
                GameObject avatar = BuildCharacter(Template("NetworkPlayer"));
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
            Set(scope, "audioCueProfile", CueProfile());
            Set(scope, "characterRoster", Roster(Template));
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
            go.AddComponent<CharacterAnimator>();
            return go;
        }

        /// <summary>A piece of an arena on its own box collider.</summary>
        private static T Piece<T>(GameObject arena, string name, Vector3 localPosition, Vector3 size) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(arena.transform, false);
            go.transform.localPosition = localPosition;
            go.AddComponent<BoxCollider>().size = size;
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The selectable characters: blank placeholder models (a body to render and an Animator) without names
        /// (the roster calls them Character 1 to 4), and a blank locomotion controller.
        /// </summary>
        private static CharacterRoster Roster(Func<string, GameObject> newTemplate)
        {
            var entries = new List<CharacterRoster.Entry>();
            for (int i = 1; i <= 4; i++)
            {
                GameObject model = newTemplate($"Character{i}");
                model.AddComponent<Animator>();
                var body = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                body.name = $"Character{i}Body";
                body.transform.SetParent(model.transform, false);
                body.transform.localPosition = new Vector3(0f, 1f, 0f);
                entries.Add(new CharacterRoster.Entry { modelPrefab = model });
            }
            var roster = ScriptableObject.CreateInstance<CharacterRoster>();
            Set(roster, "entries", entries);
            Set(roster, "locomotionController", new RuntimeAnimatorController());
            return roster;
        }

        /// <summary>A cue entry for every AudioCue, each with a blank placeholder clip named after its cue.</summary>
        private static AudioCueProfile CueProfile()
        {
            var entries = new List<AudioCueProfile.CueEntry>();
            foreach (AudioCue cue in Enum.GetValues<AudioCue>())
                if (cue != AudioCue.None)
                    entries.Add(new AudioCueProfile.CueEntry { Cue = cue, Clip = new AudioClip { name = cue.ToString() }, Volume = 1f, Pitch = 1f });
            var profile = ScriptableObject.CreateInstance<AudioCueProfile>();
            Set(profile, "entries", entries.ToArray());
            return profile;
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

            // Whoever walks off the arena falls into it and is put back at the spawn.
            Set(Piece<DeathPlaneZone>(root, "DeathPlane", new Vector3(0f, -20f, 0f), new Vector3(length + 40f, 2f, width + 40f)),
                "respawnPoint", spawn.transform);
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
