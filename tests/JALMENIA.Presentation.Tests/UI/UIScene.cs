using System;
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

        public HudScene()
        {
            EngineLoop.Reset();
            var clock = new UnityGameClock();
            Match = new MatchService(clock);
            Health = new HealthService(clock);
            EngineLoop.BeforeUpdate += Match.Tick;
            View = new GameObject("Scope").AddComponent<GameHUD>();
            View.Construct(new ThrowableService(ThrowableCatalog.Defaults(), clock), Health, Hud, null, Match, null);
        }

        public void Dispose()
        {
            EngineLoop.BeforeUpdate -= Match.Tick;
            EngineLoop.Reset();
        }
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
