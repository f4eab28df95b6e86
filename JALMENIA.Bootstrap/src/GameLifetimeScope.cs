/*
 * Builds the dependency container for the scene and ties it to the scene's components. Awake first
 * caps the mobile frame rate and adds any missing view component to this GameObject, then calls
 * base.Awake, which builds the container and runs Configure. Configure registers the core and
 * gameplay services as singletons. It picks character, cosmetic and throwable data from the
 * serialized assets, or from code defaults when they are absent. It then registers the scene
 * components, some always and some only when found. Awake must finish its component checks before
 * base.Awake, because Configure's unconditional hierarchy registrations expect those components to
 * exist.
 */
using UnityEngine;
using VContainer;
using VContainer.Unity;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Characters;
using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Logging;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Core.Quest;
using JALMENIA.Core.Story;
using JALMENIA.Core.Time;
using JALMENIA.Domain.Audio;
using JALMENIA.Domain.Characters;
using JALMENIA.Domain.Localization;
using JALMENIA.Domain.Combat;
using JALMENIA.Infrastructure.Audio;
using JALMENIA.Infrastructure.Input;
using JALMENIA.Infrastructure.Localization;
using JALMENIA.Infrastructure.Logging;
using JALMENIA.Infrastructure.Net;
using JALMENIA.Infrastructure.Time;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.Collectibles;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Dialogue;
using JALMENIA.Presentation.HUD;
using JALMENIA.Presentation.Input;
using JALMENIA.Presentation.Level;
using JALMENIA.Presentation.NPC;
using JALMENIA.Services.Characters;
using JALMENIA.Services.Collectibles;
using JALMENIA.Services.Combat;
using JALMENIA.Services.Dialogue;
using JALMENIA.Services.HUD;
using JALMENIA.Services.Match;
using JALMENIA.Services.Movement;
using JALMENIA.Services.Quest;
using JALMENIA.Services.Story;

namespace JALMENIA.Bootstrap
{
    /// <summary>
    /// Composition root for the showcase scene.
    ///
    /// Root wiring (VContainer):
    ///   - target frame rate on mobile platforms
    ///   - service registrations — clock / logging / input / audio /
    ///     localization / catalog services
    ///
    /// Scene wiring (composition-by-presence):
    ///   - Awake makes sure the view components exist before the container
    ///     is built
    ///   - SceneServiceWirer receives the services through its injected
    ///     Construct method and pushes them into the scene's components
    ///   - Player movement and the follow camera are registered only when
    ///     present in the scene
    /// </summary>
    public sealed class GameLifetimeScope : LifetimeScope
    {
        [Header("Audio")]
        [SerializeField] private AudioCueProfile audioCueProfile;

        [Header("Localization")]
        [SerializeField] private LocalizationTable[] localizationTables;
        [SerializeField] private LocaleCode defaultLocale;

        [Header("Characters")]
        [SerializeField] private CharacterCatalog characterCatalog;
        [SerializeField] private CosmeticCatalog cosmeticCatalog;
        [Tooltip("Selectable player characters (iThappy models). When set, it is " +
                 "the source of the character-select options; falls back to the " +
                 "colour catalog when empty.")]
        [SerializeField] private CharacterRoster characterRoster;

        [Header("Throwables")]
        [SerializeField] private ThrowableCatalog throwableCatalog;

        protected override void Awake()
        {
            // The frame cap applies only on mobile. Setting vSyncCount to 0 lets Unity honour
            // targetFrameRate instead of syncing to the display refresh.
            if (Application.isMobilePlatform)
            {
                Application.targetFrameRate = 60;
                QualitySettings.vSyncCount = 0;
            }

            // These calls run before base.Awake, so every type that Configure registers
            // unconditionally from the hierarchy exists by the time the container is built.
            // PlayerRespawnController is not ensured here, so Configure registers it
            // conditionally.
            EnsureSceneComponent<SceneServiceWirer>();
            EnsureSceneComponent<DialogueView>();
            EnsureSceneComponent<GameHUD>();
            EnsureSceneComponent<BossHUD>();
            EnsureSceneComponent<ThrowController>();
            EnsureSceneComponent<PlayerMelee>();
            EnsureSceneComponent<PlayerDamageFlash>();
            EnsureSceneComponent<TeaCarryMonitor>();
            EnsureSceneComponent<PlayerBreathController>();
            EnsureSceneComponent<TouchControls>();

            // base.Awake builds the container and invokes Configure. Moving this line above the
            // checks would let Configure register components that do not yet exist.
            base.Awake();
        }

        /// <summary>
        /// Searches the whole scene, inactive objects included, so an instance authored anywhere
        /// counts. A new component is added to this scope's own GameObject only when no instance
        /// exists at all. A second call for the same type therefore adds nothing.
        /// </summary>
        private void EnsureSceneComponent<T>() where T : Component
        {
            if (FindAnyObjectByType<T>(FindObjectsInactive.Include) == null)
            {
                gameObject.AddComponent<T>();
            }
        }

        /// <summary>
        /// The conditional counterpart used by Configure: a type absent from the scene is skipped
        /// entirely instead of being added. This way, optional rig parts never appear as empty
        /// components.
        /// </summary>
        private void RegisterHierarchyIfPresent<T>(IContainerBuilder builder) where T : Component
        {
            if (FindAnyObjectByType<T>(FindObjectsInactive.Include) != null)
            {
                builder.RegisterComponentInHierarchy<T>();
            }
        }

        protected override void Configure(IContainerBuilder builder)
        {
            // Core services
            builder.Register<IGameClock, UnityGameClock>(Lifetime.Singleton);
            // Factory lambdas run when the service is first resolved, and the Singleton lifetime
            // keeps that one instance. Serialized fields such as audioCueProfile are read at that
            // moment, not when Configure runs.
            builder.Register<ILoggingService>(_ => new UnityLoggingService(LogLevel.Info), Lifetime.Singleton);
            // RegisterEntryPoint lets VContainer drive the service's player-loop callbacks. The As
            // call also makes it resolvable through IInputService.
            builder.RegisterEntryPoint<UnityInputService>(Lifetime.Singleton).As<IInputService>();
            builder.Register<IAudioService>(_ => new UnityAudioService(audioCueProfile), Lifetime.Singleton);
            builder.Register<ILocalizationService>(
                _ => new UnityLocalizationService(localizationTables, defaultLocale),
                Lifetime.Singleton);

            // The roster is the single source of selectable characters; fall
            // back to the placeholder colour catalog when it is unassigned or empty.
            if (characterRoster != null) builder.RegisterInstance(characterRoster);
            // The options are computed once, while Configure runs. With a roster of three entries,
            // the options come from ToOptions. With a roster that is assigned but empty, the
            // roster is still registered as an instance, but the options come from
            // characterCatalog.ToData(). With neither asset assigned, they come from
            // CharacterCatalog.Defaults().
            var characterOptions = (characterRoster != null && characterRoster.Count > 0)
                ? characterRoster.ToOptions()
                : (characterCatalog != null ? characterCatalog.ToData() : CharacterCatalog.Defaults());

            // The factory captures the precomputed characterOptions and passes a default character
            // index of 0 and a default team of 1.
            builder.Register<ICharacterSelectionService>(
                _ => new CharacterSelectionService(characterOptions, defaultCharacter: 0, defaultTeam: 1),
                Lifetime.Singleton);

            // Cosmetics: assign the data asset; the code defaults are
            // zero-art stand-ins.
            builder.Register<ICosmeticService>(
                _ => new CosmeticService(
                    cosmeticCatalog != null ? cosmeticCatalog.ToHats() : CosmeticCatalog.DefaultHats(),
                    cosmeticCatalog != null ? cosmeticCatalog.ToGlasses() : CosmeticCatalog.DefaultGlasses()),
                Lifetime.Singleton);

            // Scene-1 gameplay services
            builder.Register<ICollectibleService, CollectibleService>(Lifetime.Singleton);
            builder.Register<IQuestService, QuestService>(Lifetime.Singleton);
            builder.Register<IDialogueService, DialogueService>(Lifetime.Singleton);
            // TossService, ThrowableService and MatchService are registered as entry points, so
            // the container also drives their lifecycle callbacks. Each is exposed under its
            // interface.
            builder.RegisterEntryPoint<TossService>(Lifetime.Singleton).As<ITossService>();
            // Throw families are data: author a ThrowableCatalog asset to
            // reskin/re-balance; the code defaults are the zero-art fallback.
            builder.RegisterInstance(throwableCatalog != null
                ? throwableCatalog
                : ThrowableCatalog.Defaults());
            builder.RegisterEntryPoint<ThrowableService>(Lifetime.Singleton).As<IThrowableService>();
            builder.Register<IProjectileNetSync, NullProjectileNetSync>(Lifetime.Singleton);
            builder.RegisterEntryPoint<MatchService>(Lifetime.Singleton).As<IMatchService>();

            // Scene-2 co-op services
            builder.Register<IHealthService, HealthService>(Lifetime.Singleton);
            builder.Register<IHUDService, HUDService>(Lifetime.Singleton);
            builder.Register<IBossService, BossService>(Lifetime.Singleton);
            builder.Register<ICarryService, CarryService>(Lifetime.Singleton);
            builder.Register<IStoryService, StoryService>(Lifetime.Singleton);
            builder.Register<IKeyService, KeyService>(Lifetime.Singleton);

            // Co-op networking seam — the first scene behaviour implementing
            // INetworkSessionService is used; otherwise a local loopback session.
            builder.Register<INetworkSessionService>(_ =>
            {
                // The scan runs on first resolve, not during Configure. It covers only active
                // MonoBehaviours, in unsorted order, so if several implement
                // INetworkSessionService, the one that is returned is not fixed. The Singleton
                // lifetime caches whichever result comes back.
                foreach (var behaviour in FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                {
                    if (behaviour is INetworkSessionService session)
                    {
                        return session;
                    }
                }

                // When no active behaviour implements the interface, a fresh local loopback
                // session is created and cached as the singleton.
                return new LocalLoopbackSessionService();
            }, Lifetime.Singleton);

            // Player + camera rig — registered only when present in the scene
            RegisterHierarchyIfPresent<MovementService>(builder);
            // Awake never adds MovementService or SimpleFollowCamera, so they go through the
            // conditional path. A scene without a player or camera rig simply leaves these types
            // unregistered.
            RegisterHierarchyIfPresent<SimpleFollowCamera>(builder);

            // Scene view components — Awake guarantees these exist.
            builder.RegisterComponentInHierarchy<SceneServiceWirer>();
            builder.RegisterComponentInHierarchy<DialogueView>();
            builder.RegisterComponentInHierarchy<GameHUD>();
            builder.RegisterComponentInHierarchy<BossHUD>();
            builder.RegisterComponentInHierarchy<ThrowController>();
            builder.RegisterComponentInHierarchy<PlayerMelee>();
            builder.RegisterComponentInHierarchy<PlayerDamageFlash>();
            // PlayerRespawnController is the only view component here that Awake does not ensure,
            // so it is registered only when the scene contains one.
            RegisterHierarchyIfPresent<PlayerRespawnController>(builder);
            builder.RegisterComponentInHierarchy<TeaCarryMonitor>();
            builder.RegisterComponentInHierarchy<PlayerBreathController>();
            builder.RegisterComponentInHierarchy<TouchControls>();
        }
    }
}
