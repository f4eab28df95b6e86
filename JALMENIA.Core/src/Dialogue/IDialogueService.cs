using System;

namespace JALMENIA.Core.Dialogue {
    /// <summary>
    /// Lightweight dialogue/event popup. Deliberately NOT a full dialogue system
    /// (no node graph, branching, voice) — just: show a short NPC-style line box,
    /// then dismiss.
    /// </summary>
    public interface IDialogueService {
        bool IsShowing { get; }
        string CurrentLine { get; }
        string CurrentSpeaker { get; }
        void Show(string speaker, string[] lines, System.Action onComplete = null);
        /// <summary>
        /// Returns whether another line is shown; false means the last line ended and onComplete
        /// should run.
        /// </summary>
        bool Advance();
        void Dismiss();  // force-close the line
    }
}
