using System;
using JALMENIA.Core.Dialogue;

namespace JALMENIA.Services.Dialogue {
    /// <summary>
    /// One line box at a time. Show copies the lines (callers reuse their buffers) and shows the
    /// first; Advance moves on and, past the last line, closes and runs onComplete.
    /// </summary>
    public sealed class DialogueService : IDialogueService {
        private string[] _lines = new string[0];
        private int _index;
        private Action _onComplete;

        public bool IsShowing { get; private set; }
        public string CurrentSpeaker { get; private set; }
        public string CurrentLine => IsShowing ? _lines[_index] : null;

        public void Show(string speaker, string[] lines, Action onComplete = null) {
            _lines = lines != null ? (string[])lines.Clone() : new string[0];
            _index = 0;
            _onComplete = onComplete;
            CurrentSpeaker = speaker;
            IsShowing = _lines.Length > 0;
            if (!IsShowing) Complete();
        }

        public bool Advance() {
            if (!IsShowing) return false;
            if (_index + 1 < _lines.Length) {
                _index++;
                return true;
            }
            IsShowing = false;
            Complete();
            return false;
        }

        public void Dismiss() {
            IsShowing = false;
            _onComplete = null;
        }

        private void Complete() {
            var done = _onComplete;
            _onComplete = null;
            done?.Invoke();
        }
    }
}
