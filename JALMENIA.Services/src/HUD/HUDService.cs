/*
 * Turns each HUD call into an event raised synchronously to its current subscribers. With no
 * subscriber a call does nothing and no state is kept, so a view that subscribes later misses
 * earlier prompts and fade values.
 */
using System;
using JALMENIA.Core.HUD;

namespace JALMENIA.Services.HUD {
    /// <summary>Relays HUD requests as events; the HUD view listens and draws.</summary>
    public sealed class HUDService : IHUDService {
        public event Action<string> OnShowPrompt;
        public event Action OnHidePrompt;
        public event Action<float> OnFadeAlpha;
        public event Action OnShowVictory;

        public void ShowActionPrompt(string text) => OnShowPrompt?.Invoke(text);
        public void HideActionPrompt() => OnHidePrompt?.Invoke();
        public void SetFadeAlpha(float alpha01) => OnFadeAlpha?.Invoke(alpha01);
        public void ShowVictoryOverlay() => OnShowVictory?.Invoke();
    }
}
