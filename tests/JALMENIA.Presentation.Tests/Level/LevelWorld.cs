/*
 * Builds a level scene: one instance of each gameplay service, keyboard input, and a TR
 * localization table filled from the constructor's key/value pairs, with the HUD prompt mirrored
 * into Prompt. The constructor resets the loop and hooks input ticking, so it must run before any
 * level object is created, and Dispose undoes both. Tests then place a player and zones and drive
 * them with Walk and PressInteract, which both advance frames.
 */
using System;
using System.Collections.Generic;
using JALMENIA.Core.Localization;
using JALMENIA.Domain.Localization;
using JALMENIA.Infrastructure.Input;
using JALMENIA.Infrastructure.Localization;
using JALMENIA.Infrastructure.Time;
using JALMENIA.Services.Collectibles;
using JALMENIA.Services.Combat;
using JALMENIA.Services.Dialogue;
using JALMENIA.Services.HUD;
using JALMENIA.Services.Quest;
using JALMENIA.Services.Story;
using JALMENIA.Tests.Support;
using UnityEngine;
using UnityEngine.InputSystem;

namespace JALMENIA.Presentation.Tests.Level
{
    /// <summary>
    /// A level scene on the stand-in engine with the services SceneServiceWirer hands to the
    /// level's pieces; the player presses E on the keyboard.
    /// </summary>
    internal sealed class LevelWorld : IDisposable
    {
        public readonly QuestService Quests = new QuestService();
        public readonly DialogueService Dialogue = new DialogueService();
        public readonly HUDService Hud = new HUDService();
        public readonly KeyService Keys = new KeyService();
        public readonly CarryService Carry = new CarryService();
        public readonly CollectibleService Collectibles = new CollectibleService();
        public readonly StoryService Story = new StoryService();
        public readonly BossService Boss = new BossService();
        public readonly HealthService Health = new HealthService(new UnityGameClock());
        public readonly UnityInputService Input;
        public readonly UnityLocalizationService Loc;
        /// <summary>The prompt on screen, null when hidden.</summary>
        public string Prompt;

        public LevelWorld(params (string key, string value)[] texts)
        {
            EngineLoop.Reset();
            Input = new UnityInputService();
            var table = ScriptableObject.CreateInstance<LocalizationTable>();
            var entries = new List<LocalizationTable.Entry>();
            foreach (var (key, value) in texts) entries.Add(new LocalizationTable.Entry { key = key, value = value });
            // The entry list is a private serialized field, so it is filled through
            // Serialized.Set; duplicate keys are added as given.
            Serialized.Set(table, "entries", entries);
            Loc = new UnityLocalizationService(new[] { table }, LocaleCode.TR);
            // Prompt holds the last shown text and returns to null on hide, so tests can read the
            // prompt without a UI.
            Hud.OnShowPrompt += t => Prompt = t;
            Hud.OnHidePrompt += () => Prompt = null;
            EngineLoop.BeforeUpdate += TickInput;
        }

        // The container ticks the input service as an entry point; here the scene does.
        private void TickInput() => Input.Tick();

        public GameObject Player(Vector3 at)
        {
            // The Player tag, a collider and a Rigidbody without gravity let zones detect the
            // player while it stays where Walk puts it.
            var go = new GameObject("Player") { tag = "Player" };
            go.transform.position = at;
            go.AddComponent<BoxCollider>();
            go.AddComponent<Rigidbody>().useGravity = false;
            return go;
        }

        /// <summary>A trigger piece of the level: a box of the given size holding T.</summary>
        public T Zone<T>(Vector3 at, float size = 2f) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.position = at;
            // The default size 2 gives a 2 by 2 by 2 box centred on at.
            go.AddComponent<BoxCollider>().size = Vector3.one * size;
            return go.AddComponent<T>();
        }

        public static Transform Point(Vector3 at)
        {
            var go = new GameObject("Point");
            go.transform.position = at;
            return go.transform;
        }

        /// <summary>Moves the player there and lets physics see it.</summary>
        public void Walk(GameObject player, Vector3 to)
        {
            player.transform.position = to;
            EngineLoop.Step(2);
        }

        public void PressInteract()
        {
            // E is held for one frame and released for the next, so the press is seen once and the
            // key is not left down for the next call.
            Keyboard.current.SetButton("e", true);
            EngineLoop.Step();
            Keyboard.current.SetButton("e", false);
            EngineLoop.Step();
        }

        public void Dispose()
        {
            // Unhooking before Reset keeps the tick from running against the disposed input
            // service.
            EngineLoop.BeforeUpdate -= TickInput;
            Input.Dispose();
            EngineLoop.Reset();
        }
    }
}
