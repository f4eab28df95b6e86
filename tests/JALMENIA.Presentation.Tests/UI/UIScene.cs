using System;
using System.Collections.Generic;
using JALMENIA.Core.Audio;
using JALMENIA.Domain.Combat;
using JALMENIA.Infrastructure.Time;
using JALMENIA.Presentation.HUD;
using JALMENIA.Services.Combat;
using JALMENIA.Services.HUD;
using JALMENIA.Services.Match;
using UnityEngine;
using UnityEngine.InputSystem;

namespace JALMENIA.Presentation.Tests.UI
{
    /// <summary>The in-game HUD on the stand-in engine, injected as the scope would, with the match ticked each frame.</summary>
    internal sealed class HudScene : IDisposable
    {
        public readonly MatchService Match;
        public readonly HealthService Health;
        public readonly HUDService Hud = new HUDService();
        public readonly GameHUD View;
        public readonly HeardCues Heard = new HeardCues();

        public HudScene()
        {
            EngineLoop.Reset();
            var clock = new UnityGameClock();
            Match = new MatchService(clock);
            Health = new HealthService(clock);
            EngineLoop.BeforeUpdate += Match.Tick;
            View = new GameObject("Scope").AddComponent<GameHUD>();
            View.Construct(new ThrowableService(ThrowableCatalog.Defaults(), clock), Health, Hud, null, Match, Heard);
        }

        public void Dispose()
        {
            EngineLoop.BeforeUpdate -= Match.Tick;
            EngineLoop.Reset();
        }
    }

    /// <summary>The cues the HUD asked to play, in order.</summary>
    internal sealed class HeardCues : List<AudioCue>, IAudioService
    {
        public void Play(AudioCue cue) => Add(cue);
        public void PlayLoop(AudioCue cue) { }
        public void StopLoop(AudioCue cue) { }
    }

    internal static class Keys
    {
        /// <summary>One key tap: down for a frame, then up for a frame.</summary>
        public static void Press(string key)
        {
            Keyboard.current.SetButton(key, true);
            EngineLoop.Step();
            Keyboard.current.SetButton(key, false);
            EngineLoop.Step();
        }
    }
}
