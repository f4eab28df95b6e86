/*
 * Hands the container's services to scene objects that are not injected themselves. Construct
 * stores twelve service references. Start, which runs later, searches the scene once for each kind
 * of presentation component and calls its Init with the services that component needs. Start then
 * subscribes handlers that route breath changes to the HUD, boss phase changes to the disco tiles,
 * audio and story, and collection events to audio. Everything is wired once, at Start, so objects
 * created after that receive no Init.
 */
using UnityEngine;
using VContainer;
using VContainer.Unity;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Quest;
using JALMENIA.Core.Story;
using JALMENIA.Presentation.Collectibles;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Dialogue;
using JALMENIA.Presentation.HUD;
using JALMENIA.Presentation.Level;
using JALMENIA.Presentation.NPC;
using JALMENIA.Services.Movement;

namespace JALMENIA.Bootstrap
{
    /// <summary>
    /// Scene-side wiring for the showcase.
    ///
    /// The scene's presentation components expose Init(service) hooks; this
    /// wirer is the ONLY thing that resolves the injected services and pushes
    /// them in. GameLifetimeScope makes sure it exists and registers it, so
    /// VContainer calls Construct before Start runs.
    /// </summary>
    public sealed class SceneServiceWirer : MonoBehaviour
    {
        /// <summary>
        /// These references are set once in Construct and never reassigned. The event lambdas in
        /// Start read them through this instance.
        /// </summary>
        private ICollectibleService _collectibles;
        private IQuestService _quests;
        private IDialogueService _dialogue;
        private IInputService _input;
        private IHUDService _hud;
        private IBossService _boss;
        private IAudioService _audio;
        private ILocalizationService _loc;
        private IHealthService _health;
        private ICarryService _carry;
        private IStoryService _story;
        private IKeyService _keys;

        /// <summary>
        /// VContainer resolves every parameter from the scope. All twelve interfaces are registered
        /// in GameLifetimeScope.Configure, and all of them as singletons, so each component here
        /// shares the same instances.
        /// </summary>
        [Inject]
        public void Construct(ICollectibleService collectibles, IQuestService quests,
            IDialogueService dialogue, IInputService input, IHUDService hud,
            IBossService boss, IAudioService audio, ILocalizationService loc,
            IHealthService health, ICarryService carry, IStoryService story,
            IKeyService keys)
        {
            _collectibles = collectibles;
            _quests = quests;
            _dialogue = dialogue;
            _input = input;
            _hud = hud;
            _boss = boss;
            _audio = audio;
            _loc = loc;
            _health = health;
            _carry = carry;
            _story = story;
            _keys = keys;
        }

        /// <summary>
        /// Each search runs once. Searches without FindObjectsInactive.Include skip objects that
        /// are inactive at this moment, so those objects never get an Init. For each type, the
        /// searches that include inactive objects also reach components that start hidden.
        /// </summary>
        private void Start()
        {
            // Collectible pickups
            foreach (var pickup in FindObjectsByType<JALMENIA.Presentation.Collectibles.CollectiblePickup>(FindObjectsSortMode.None))
            {
                pickup.Init(_collectibles);
            }

            // Scene-1 presentation props
            foreach (var npc in FindObjectsByType<NpcDialogueTrigger>(FindObjectsSortMode.None))
            {
                // NPC triggers receive quest, dialogue, input, HUD and localization services.
                // QuestDoor receives only the quest service.
                npc.Init(_quests, _dialogue, _input, _hud, _loc);
            }

            foreach (var door in FindObjectsByType<QuestDoor>(FindObjectsSortMode.None))
            {
                door.Init(_quests);
            }

            // Keyed doors and room keys
            foreach (var keyedDoor in FindObjectsByType<KeyedDoor>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                // Keyed doors, room keys and the following route props are searched with inactive
                // objects included, so they are initialized even when disabled at Start.
                keyedDoor.Init(_keys, _input, _hud, _loc);
            }

            foreach (var roomKey in FindObjectsByType<RoomKeyPickup>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                roomKey.Init(_keys, _hud, _loc);
            }

            // Secret room: hidden kitchen door
            foreach (var secretDoor in FindObjectsByType<SecretKitchenDoor>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                secretDoor.Init(_input, _hud, _loc);
            }

            // Water route: kitchen sink passage
            foreach (var waterway in FindObjectsByType<KitchenSinkPassage>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                waterway.Init(_input, _hud, _loc);
            }

            // Arcade route
            foreach (var passage in FindObjectsByType<ArcadePassage>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                passage.Init(_input, _hud, _loc);
            }

            foreach (var dispenser in FindObjectsByType<ArcadeTokenDispenser>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                dispenser.Init(_input, _hud, _loc);
            }

            foreach (var teleporter in FindObjectsByType<ArcadeTeleporter>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                teleporter.Init(_input, _hud, _loc);
            }

            // Boss fight props and zones
            var boss = FindAnyObjectByType<DiscoballBoss>(FindObjectsInactive.Include);
            // FindAnyObjectByType returns at most one instance. With several bosses or weak points
            // in the scene, only one receives the boss service, and a missing one is simply
            // skipped.
            if (boss != null)
            {
                boss.Init(_boss);
            }

            var weakPoint = FindAnyObjectByType<BossWeakPoint>(FindObjectsInactive.Include);
            if (weakPoint != null)
            {
                weakPoint.Init(_boss);
            }

            foreach (var tileProjectile in FindObjectsByType<DiscoTileProjectile>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                // Disco tile projectiles are found even when inactive, so pooled or hidden
                // projectiles get the health service before they are enabled.
                tileProjectile.Init(_health);
            }

            foreach (var arenaZone in FindObjectsByType<BossArenaZone>(FindObjectsSortMode.None))
            {
                arenaZone.Init(_boss);
            }

            foreach (var completeZone in FindObjectsByType<LevelCompleteZone>(FindObjectsSortMode.None))
            {
                completeZone.Init(_boss, _hud, _loc);
            }

            foreach (var deathPlane in FindObjectsByType<DeathPlaneZone>(FindObjectsSortMode.None))
            {
                deathPlane.Init(_health);
            }

            foreach (var mook in FindObjectsByType<MookEnemy>(FindObjectsSortMode.None))
            {
                // Mook enemies receive the collectible service in addition to health and audio.
                mook.Init(_health, _audio, _collectibles);
            }

            foreach (var argue in FindObjectsByType<TableArgueNpc>(FindObjectsSortMode.None))
            {
                argue.Init(_quests, _dialogue, _input, _hud, _loc, _collectibles);
            }

            foreach (var pickup in FindObjectsByType<QuestItemPickup>(FindObjectsSortMode.None))
            {
                pickup.Init(_collectibles, _quests, _dialogue, _hud, _input, _loc);
            }

            // NPCs; the cat gets the player's movement anchor.
            var playerAnchor = FindAnyObjectByType<MovementService>(FindObjectsInactive.Include)?.transform;
            // playerAnchor is null when the scene has no MovementService. It is passed to every
            // cat as is, together with the same value 7f.
            foreach (var cat in FindObjectsByType<PetCat>(FindObjectsSortMode.None))
            {
                cat.Init(playerAnchor, _input, _dialogue, _loc, 7f);
            }

            foreach (var photographer in FindObjectsByType<PhotographerNpc>(FindObjectsSortMode.None))
            {
                photographer.Init(_quests, _dialogue, _input, _hud, _loc, _carry);
            }

            foreach (var teaTarget in FindObjectsByType<TeaDeliveryTarget>(FindObjectsSortMode.None))
            {
                teaTarget.Init(_quests, _collectibles, _dialogue, _input, _hud, _loc, _carry);
            }
            // Story staging: intro sequence, hypnotised NPCs, DJ booth entrance
            foreach (var intro in FindObjectsByType<IntroSequencer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                intro.Init(_story, _dialogue, _input, _hud, _loc);
            }

            // Each hypnotised NPC gets its index times 0.37, wrapped modulo 2π (about 6.283). For
            // example, index 0 gives 0, index 10 gives 3.7, and index 17 gives 6.29, which wraps
            // to about 0.007. The search order is unsorted, so which NPC receives which value is
            // not fixed.
            var npcIndex = 0;
            foreach (var hypnotized in FindObjectsByType<HypnotizedNpc>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                hypnotized.Init(_story, (npcIndex++ * 0.37f) % (Mathf.PI * 2f));
            }

            foreach (var booth in FindObjectsByType<DjBoothEntrance>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                booth.Init(_story, _boss, _hud, _loc);
            }

            foreach (var djCharacter in FindObjectsByType<DjCharacterController>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                djCharacter.Init(_story, _dialogue, _hud, _loc);
            }

            foreach (var endButton in FindObjectsByType<HypnoEndButton>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                endButton.Init(_input, _hud, _loc, _story, _boss, _audio);
            }

            // Breath → HUD
            var gameHud = FindAnyObjectByType<GameHUD>(FindObjectsInactive.Include);
            var breath = FindAnyObjectByType<PlayerBreathController>(FindObjectsInactive.Include);

            // The first SetBreath call syncs the HUD straight away. Both handlers then read
            // BreathFraction01 and IsUnderwater at the moment the event fires. With either
            // component missing, no breath wiring happens.
            if (gameHud != null && breath != null)
            {
                gameHud.SetBreath(breath.BreathFraction01, breath.IsUnderwater);
                breath.OnBreathChanged += f => gameHud.SetBreath(f, breath.IsUnderwater);
                breath.OnUnderwaterChanged += () => gameHud.SetBreath(breath.BreathFraction01, breath.IsUnderwater);
            }

            // Only active tiles are collected, and the array is captured by the handler. Tiles
            // enabled or created later never receive phase changes.
            var tiles = FindObjectsByType<DiscoTile>(FindObjectsSortMode.None);
            if (tiles.Length > 0)
            {
                // OnPhaseChanged may get up to three handlers: tiles, then audio, then story. C#
                // multicast delegates invoke them in subscription order, so on Defeated, the tiles
                // update and the audio plays before the story advances.
                _boss.OnPhaseChanged += phase =>
                {
                    for (var i = 0; i < tiles.Length; i++)
                    {
                        tiles[i].SetBossPhase(phase);
                    }
                };
            }

            // Generic SFX routing
            if (_audio != null)
            {
                _collectibles.OnCollected += (_, _) => _audio.Play(AudioCue.Collect);
                _boss.OnPhaseChanged += phase =>
                {
                    // Only Phase2 and Phase3 play the phase cue, and only Defeated plays the
                    // defeat cue. Any other phase is silent.
                    if (phase == BossPhase.Phase2 || phase == BossPhase.Phase3) _audio.Play(AudioCue.BossPhase);
                    else if (phase == BossPhase.Defeated) _audio.Play(AudioCue.BossDefeated);
                };
            }

            // Boss victory advances the story
            _boss.OnPhaseChanged += phase =>
            {
                // On Defeated, the story is advanced in two steps, DjConfrontation first and then
                // BossVictory. Reversing the calls would change which phase the story reaches
                // last.
                if (phase == BossPhase.Defeated)
                {
                    // The beaten boss's DJ is confronted first: he escapes by jetpack.
                    _story.AdvanceTo(StoryPhase.DjConfrontation);
                    _story.AdvanceTo(StoryPhase.BossVictory);
                }
            };
        }
    }
}
