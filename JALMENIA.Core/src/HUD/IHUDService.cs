using System;

namespace JALMENIA.Core.HUD {
    /// <summary>
    /// Presentation-only contract — the UI layer (SA.HUD) depends on this, never the
    /// reverse; Core deliberately holds no UI state or rendering code.
    /// </summary>
    public interface IHUDService {
        event Action<string> OnShowPrompt;
        event Action OnHidePrompt;
        event Action<float> OnFadeAlpha;
        event Action OnShowVictory;

        void ShowActionPrompt(string text);
        void HideActionPrompt();
        /// <summary>
        /// Alpha is expected from 0 to 1 and is forwarded to OnFadeAlpha listeners.
        /// </summary>
        void SetFadeAlpha(float alpha01);
        void ShowVictoryOverlay();
    }
}
