using System.Collections;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Story;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Level 01 — The Call. Fires the scripted opener: the narrator explains
    /// the hypnosis problem, puts on the headphones (Story.GrantHeadphones),
    /// and sets the objective to locate the DJ booth.
    /// </summary>
    public sealed class IntroSequencer : MonoBehaviour
    {
        [Header("Dialogue")]
        [SerializeField] private string speakerKey = "intro.narrator.name";
        [SerializeField] private string line1Key = "intro.line.1";
        [SerializeField] private string line2Key = "intro.line.2";
        [SerializeField] private string line3Key = "intro.line.3";
        [SerializeField] private string objectiveKey = "intro.objective.find_dj";

        [Header("Timing")]
        [SerializeField] private float initialDelay = 0.8f;
        [SerializeField] private float lineHoldSeconds = 3.2f;
        [SerializeField] private float objectiveSeconds = 4f;

        private IStoryService _story;
        private IDialogueService _dialogue;
        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;

        public void Init(
            IStoryService story,
            IDialogueService dialogue,
            IInputService input,
            IHUDService hud,
            ILocalizationService loc)
        {
            _story = story;
            _dialogue = dialogue;
            _input = input;
            _hud = hud;
            _loc = loc;
        }

        private IEnumerator Start()
        {
            // The composition root may Init() us slightly after scene Start();
            // wait a few frames without blocking forever if services never arrive.
            for (int i = 0; i < 120 && _story == null; i++) { yield return null; }
            if (_story == null) { yield break; }
            // The opener only plays in the Intro phase, so reloading a later phase skips it.
            if (_story.Phase != StoryPhase.Intro) { yield break; }

            yield return new WaitForSeconds(initialDelay);

            string speaker = Loc(speakerKey, "ISOT");
            if (_dialogue != null)
            {
                string[] lines =
                {
                    Loc(line1Key, "Düğündeki herkes... gözleri dönmüş. Hipnoz altındalar!"),
                    Loc(line2Key, "Şu kulaklıkları takarsam o sesten etkilenmem. Tamam, taktım."),
                    Loc(line3Key, "Bu sesi yayan DJ'i bulmalıyım. Yüksekteki cam kabinde olmalı."),
                };

                _dialogue.Show(speaker, lines, null);
                // The dialogue shows one line at a time: each is held, then the next follows,
                // 9.6s for three.
                for (int i = 1; i < lines.Length; i++)
                {
                    yield return new WaitForSeconds(lineHoldSeconds);
                    _dialogue.Advance();
                }
                yield return new WaitForSeconds(lineHoldSeconds);
                _dialogue.Dismiss();
            }

            // The narrative beat that earns the player their first real tool.
            _story.GrantHeadphones();
            // Moving to Hypnotized starts the swaying of every HypnotizedNpc that is subscribed.
            _story.AdvanceTo(StoryPhase.Investigation);

            if (_hud != null)
            {
                _hud.ShowActionPrompt(Loc(objectiveKey, "Görev: DJ kabinini bul."));
                yield return new WaitForSeconds(objectiveSeconds);
                _hud.HideActionPrompt();
            }
        }

        private string Loc(string key, string fallback)
        {
            if (_loc == null) { return fallback; }
            string v = _loc.Get(key);
            // A missing or empty value, or one equal to the key itself, counts as untranslated and
            // uses the fallback.
            return (!string.IsNullOrEmpty(v) && v != key) ? v : fallback;
        }
    }
}
