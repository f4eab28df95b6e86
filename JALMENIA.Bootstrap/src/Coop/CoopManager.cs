/*
 * Sets up a match around a player1 object already in the scene in one of three modes: single
 * player with optional offline bots, online with a team lobby overlay, or local split-screen co-op
 * with a second player made from a prefab. Single player and co-op move player1 to the selected
 * arena's spawn and make sure a RoundSpawnDirector exists; online mode hides player1 instead.
 * Dependencies come from the first GameLifetimeScope found at runtime, and spawned objects are
 * injected through its container. Character models and MatchParticipant name and team are set per
 * slot, and those steps are silently skipped when resolution fails.
 */
using UnityEngine;
using VContainer;
using VContainer.Unity;
using JALMENIA.Services.Movement;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Level;
using JALMENIA.Core.Characters;
using JALMENIA.Core.Input;
using JALMENIA.Core.Match;
using JALMENIA.Core.Round;
using JALMENIA.Domain.Characters;
using JALMENIA.Services.Characters;
using JALMENIA.Infrastructure.Characters;
using JALMENIA.Presentation.Character;
using JALMENIA.Presentation.HUD;
using JALMENIA.Core.Bots;
using JALMENIA.Domain.Bots;
using JALMENIA.Presentation.Bots;

namespace JALMENIA.Bootstrap.Coop
{
    [DisallowMultipleComponent]
    public sealed class CoopManager : MonoBehaviour
    {
        /// <summary>
        /// The existing scene player: it is teleported, bound to input and appearance, and used as
        /// the centre for fallback bot positions.
        /// </summary>
        [SerializeField] private GameObject player1;
        [SerializeField] private GameObject player1Camera;
        /// <summary>
        /// Template for both the co-op second player and every offline bot.
        /// </summary>
        [SerializeField] private GameObject player2Prefab;
        /// <summary>
        /// World-space offset from player1's position where the co-op second player appears.
        /// </summary>
        [SerializeField] private Vector3 player2SpawnOffset = new(2.5f, 0f, 0f);

        /// <summary>
        /// Player two and its camera are created only by StartLocalCoop.
        /// </summary>
        private GameObject _player2;
        private GameObject _player2Camera;
        /// <summary>
        /// Set at the start of StartLocalCoop so a second call returns early and never spawns a
        /// third player or camera.
        /// </summary>
        private bool _coopActive;

        public bool CoopActive => _coopActive;

        /// <summary>
        /// Resets the viewport to full screen in case split screen was set earlier. The arena is
        /// applied first so fallback bot positions circle the player's new spawn.
        /// </summary>
        public void StartSinglePlayer()
        {
            var cam = player1Camera != null ? player1Camera.GetComponent<Camera>() : null;
            if (cam != null)
            {
                cam.rect = new Rect(0f, 0f, 1f, 1f);
            }

            ApplySelectedArena();
            ApplyAppearance(player1, 0);
            EnsureRoundSpawnDirector();
            SpawnOfflineBots();
        }

        // Режим с ботами: ставим живые MatchParticipant-цели по обеим командам.
        private void SpawnOfflineBots()
        {
            var difficulty = BotSettings.Difficulty;
            // No bots when difficulty is Off, or when the template or the player is missing.
            if (difficulty == BotDifficulty.Off || player2Prefab == null || player1 == null)
            {
                return;
            }
            var blue = BotSettings.BlueCount;
            var red = BotSettings.RedCount;
            // Slot 0 belongs to the player, so bots start at 1 and run on across teams: with two
            // blue and three red, blue gets slots 1 and 2 and red gets 3, 4 and 5.
            int slot = 1;
            for (int i = 0; i < blue; i++)
            {
                SpawnOneBot(Team.Blue, slot++, difficulty);
            }
            for (int i = 0; i < red; i++)
            {
                SpawnOneBot(Team.Red, slot++, difficulty);
            }
        }

        private void SpawnOneBot(Team team, int slot, BotDifficulty difficulty)
        {
            Vector3 pos;
            Quaternion rot;
            // Фоллбэк-точка: только если спавн-точку команды выбрать не удалось.
            if (!TeamSpawnPicker.TryPickSpawn(team, out pos, out rot))
            {
                // Places the bot on a circle of radius 8 around player1 at slot × 0.9 radians,
                // facing player1. For slot 1 the offset is about (6.27, 0, 4.97).
                float angle = slot * 0.9f;
                pos = player1.transform.position + new Vector3(Mathf.Sin(angle) * 8f, 0f, Mathf.Cos(angle) * 8f);
                rot = Quaternion.LookRotation(player1.transform.position - pos, Vector3.up);
            }
            var bot = Object.Instantiate(player2Prefab, pos, rot);
            bot.name = $"Bot{slot}";

            // Локальный ввод боту не нужен — убираем до инжекта.
            var playerInput = bot.GetComponent<LocalPlayerInput>();
            if (playerInput != null)
            {
                Object.Destroy(playerInput);
            }
            // Injection runs after LocalPlayerInput is removed and before the later components are
            // added, so the added components are not part of this pass.
            var scope = Object.FindFirstObjectByType<GameLifetimeScope>();
            if (scope != null)
            {
                scope.Container.InjectGameObject(bot);
            }

            // Existing PlayerWetness and MatchParticipant components on the prefab are reused;
            // they are added only when missing.
            if (bot.GetComponent<PlayerWetness>() == null)
            {
                bot.AddComponent<PlayerWetness>();
            }
            var prt = bot.GetComponent<MatchParticipant>();
            if (prt == null)
            {
                prt = bot.AddComponent<MatchParticipant>();
            }
            prt.SetName(BotSettings.NickFor(slot));
            prt.SetTeam(team);
            BindBotAppearance(bot, slot);

            // BotBrain is always added and gets the preset profile for the chosen difficulty.
            var brain = bot.AddComponent<BotBrain>();
            brain.Configure(BotProfile.Preset(difficulty));

            if (bot.GetComponent<FallFailsafe>() == null)
            {
                bot.AddComponent<FallFailsafe>();
            }
        }

        // Внешность бота — не зеркало игрока: берём сдвиг от реально выбранного.
        // Если ростера нет — тихий скип.
        private static void BindBotAppearance(GameObject bot, int slot)
        {
            var scope = Object.FindFirstObjectByType<GameLifetimeScope>();
            if (scope == null)
            {
                return;
            }
            ICharacterSelectionService sel = null;
            CharacterRoster roster = null;
            try { sel = scope.Container.Resolve<ICharacterSelectionService>(); } catch { }
            try { roster = scope.Container.Resolve<CharacterRoster>(); } catch { }
            if (roster == null)
            {
                return;
            }
            // Picks a model offset from player one's selection, falling back to 0 without a
            // selection service. With 4 characters and a pick of 2, slot 2 gives 0 and slot 4
            // gives 2, which matches the pick and moves on to 3.
            var basePick = sel != null ? sel.GetSelectedId(0) : 0;
            // Max keeps the modulo divisor at 1 or more, so an empty roster does not divide by
            // zero. With one character every bot gets id 0.
            var count = Mathf.Max(1, roster.Count);
            var id = (basePick + slot) % count;
            if (id == basePick)
            {
                id = (id + 1) % count;
            }
            CharacterModelBinder.Bind(bot, roster, id);
        }

        // Онлайн: арена + лобби команд, камера на весь экран.
        public void EnterOnlineMode()
        {
            // Unlike ApplySelectedArena, this only activates the arena; player1 is not teleported.
            ArenaRoot.Apply(ArenaRoot.SelectedId);
            if (player1 != null)
            {
                // Локальный игрок скрыт до спавна на назначенное место.
                player1.SetActive(false);
            }
            var cam = player1Camera != null ? player1Camera.GetComponent<Camera>() : null;
            if (cam != null)
            {
                cam.rect = new Rect(0f, 0f, 1f, 1f);
            }
            // The overlay is created only when none exists, so repeated calls do not stack
            // overlays.
            if (FindAnyObjectByType<TeamLobbyOverlay>() == null)
            {
                new GameObject("TeamLobbyOverlay").AddComponent<TeamLobbyOverlay>();
            }
        }

        public void StartLocalCoop()
        {
            // Returns without changes when co-op is already running or any required reference is
            // missing.
            if (_coopActive || player1 == null || player1Camera == null || player2Prefab == null)
            {
                return;
            }

            _coopActive = true;
            ApplySelectedArena();
            var scope = Object.FindFirstObjectByType<GameLifetimeScope>();

            // Ensures player1 has local input and switches it to the first co-op scheme.
            var input = player1.GetComponent<LocalPlayerInput>();
            if (input == null)
            {
                input = player1.AddComponent<LocalPlayerInput>();
            }
            input.SetScheme(PlayerInputScheme.CoopPlayer1);

            BindMovementInput(player1, input.Input);
            ApplyAppearance(player1, 0);
            // These scene-wide lookups run before player two adds its own ThrowController and
            // PlayerMelee, so they cannot pick up player two's components.
            BindCombat(Object.FindAnyObjectByType<ThrowController>(), player1.transform, input.Input);
            BindCombat(Object.FindAnyObjectByType<PlayerMelee>(), player1.transform, input.Input);

            // Player two spawns at player1's position plus the offset, with the same rotation.
            _player2 = Object.Instantiate(player2Prefab, player1.transform.position + player2SpawnOffset, player1.transform.rotation);
            _player2.name = "Player2";
            _player2.tag = "Player";

            // Player two's input and combat components are added before injection so the container
            // fills them. Binding follows the injection.
            var input2 = _player2.AddComponent<LocalPlayerInput>();
            input2.SetScheme(PlayerInputScheme.CoopPlayer2);
            var combat2 = _player2.AddComponent<ThrowController>();
            var melee2 = _player2.AddComponent<PlayerMelee>();
            if (scope != null)
            {
                scope.Container.InjectGameObject(_player2);
            }

            BindMovementInput(_player2, input2.Input);
            BindCombat(combat2, _player2.transform, input2.Input);
            BindCombat(melee2, _player2.transform, input2.Input);
            ApplyAppearance(_player2, 1);

            var cam1 = player1Camera.GetComponent<Camera>();
            if (cam1 != null)
            {
                // Player one gets the top half of the screen; player two's camera gets the bottom
                // half.
                cam1.rect = new Rect(0f, 0.5f, 1f, 0.5f);
            }

            var follow1 = player1Camera.GetComponent<SimpleFollowCamera>();
            if (follow1 != null)
            {
                follow1.SetTarget(player1.transform);
                follow1.SetInput(input.Input);
            }

            // The clone copies every component on player1's camera. Its AudioListener is removed
            // so the scene keeps a single listener.
            _player2Camera = Object.Instantiate(player1Camera);
            _player2Camera.name = "Player2Camera";
            var listener = _player2Camera.GetComponent<AudioListener>();
            if (listener != null)
            {
                Object.Destroy(listener);
            }

            var cam2 = _player2Camera.GetComponent<Camera>();
            if (cam2 != null)
            {
                cam2.rect = new Rect(0f, 0f, 1f, 0.5f);
            }

            var follow2 = _player2Camera.GetComponent<SimpleFollowCamera>();
            if (follow2 != null)
            {
                follow2.SetTarget(_player2.transform);
                follow2.SetInput(input2.Input);
            }

            EnsureRoundSpawnDirector();
        }

        private void ApplySelectedArena()
        {
            var arena = ArenaRoot.Apply(ArenaRoot.SelectedId);
            if (arena == null || player1 == null)
            {
                return;
            }

            var spawn = arena.WorldSpawnPoint;
            // Flattened direction from the spawn to the arena centre, so the player faces the
            // centre without pitching.
            var faceCenter = arena.transform.position - spawn;
            faceCenter.y = 0f;
            // When the spawn lies within about 0.03 units of the centre, the direction is too
            // short to normalize, so the current rotation is kept.
            var rot = faceCenter.sqrMagnitude > 0.001f ? Quaternion.LookRotation(faceCenter.normalized, Vector3.up) : player1.transform.rotation;

            // Телепорт через Rigidbody без интерполяции, чтобы тело не «пролетало» к точке спавна.
            var rb = player1.GetComponent<Rigidbody>();
            if (rb != null)
            {
                var prevInterp = rb.interpolation;
                rb.interpolation = RigidbodyInterpolation.None;
                rb.position = spawn;
                rb.rotation = rot;
                // Velocities are cleared only on non-kinematic bodies.
                if (!rb.isKinematic)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
                rb.interpolation = prevInterp;
            }
            // The transform is also set, and SyncTransforms pushes the pose to physics at once so
            // queries this frame see the new position.
            player1.transform.SetPositionAndRotation(spawn, rot);
            Physics.SyncTransforms();

            var move = player1.GetComponentInChildren<MovementService>(true);
            // Clears movement state from before the teleport.
            move?.ResetLocomotionState();
            var respawn = player1.GetComponent<PlayerRespawnController>();
            // The respawn point sits 0.1 units above the spawn.
            respawn?.SetSpawn(spawn + Vector3.up * 0.1f, rot);

            if (player1Camera != null)
            {
                // Puts the camera 3.2 up and 6 behind the spawn along the facing direction.
                player1Camera.transform.position = spawn + rot * new Vector3(0f, 3.2f, -6f);
                player1Camera.transform.rotation = rot;
            }
        }

        private void EnsureRoundSpawnDirector()
        {
            if (FindAnyObjectByType<RoundSpawnDirector>() == null)
            {
                gameObject.AddComponent<RoundSpawnDirector>();
            }
        }

        // Выбор персонажа → модель, плюс участник матча с командой.
        // Если выбора нет — тихо пропускаем.
        private static void ApplyAppearance(GameObject player, int slot)
        {
            if (player == null)
            {
                return;
            }
            var scope = Object.FindFirstObjectByType<GameLifetimeScope>();
            if (scope == null)
            {
                return;
            }
            ICharacterSelectionService sel;
            // Without a selection service the whole method stops, including the MatchParticipant
            // setup below. A missing roster skips only the model.
            try { sel = scope.Container.Resolve<ICharacterSelectionService>(); }
            catch { return; }
            if (sel == null)
            {
                return;
            }
            CharacterRoster roster = null;
            try { roster = scope.Container.Resolve<CharacterRoster>(); }
            catch { roster = null; }
            if (roster != null)
            {
                CharacterModelBinder.Bind(player, roster, sel.GetSelectedId(slot));
            }

            if (player.GetComponent<PlayerWetness>() == null)
            {
                player.AddComponent<PlayerWetness>();
            }
            var prt = player.GetComponent<MatchParticipant>();
            if (prt == null)
            {
                prt = player.AddComponent<MatchParticipant>();
            }
            // Slot 0 is "Player 1" on Red; any other slot is "Player 2" on Blue.
            prt.SetName(slot == 0 ? "Player 1" : "Player 2");
            prt.SetTeam(slot == 0 ? Team.Red : Team.Blue);
        }

        private static void BindMovementInput(GameObject playerRoot, IInputService input)
        {
            if (playerRoot == null || input == null)
            {
                return;
            }
            // Takes the first MovementService under the root, including inactive children.
            var movement = playerRoot.GetComponentInChildren<MovementService>(true);
            if (movement != null)
            {
                movement.SetInput(input);
            }
        }

        /// <summary>
        /// The combat binders do nothing when the component is null, such as when
        /// FindAnyObjectByType found none.
        /// </summary>
        private static void BindCombat(ThrowController combat, Transform body, IInputService input)
        {
            if (combat != null)
            {
                combat.SetOwner(body, input);
            }
        }

        private static void BindCombat(PlayerMelee melee, Transform body, IInputService input)
        {
            if (melee != null)
            {
                melee.SetOwner(body, input);
            }
        }
    }
}
