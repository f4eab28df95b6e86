/*
 * Runs a one-shot escape for a character when the story reaches DjConfrontation. Init stores the
 * services and subscribes to phase changes, and the first matching phase starts a coroutine. The
 * coroutine stops any BobbingProp, fires the surprise trigger and shows a localized taunt for a
 * fixed time. It then ignites the jetpack effects and flies the object along a curving path,
 * spinning, shrinking and fading its materials, before deactivating it. Configure can swap the
 * animator and particle references that the coroutine reads.
 */
using System.Collections;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Story;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// The culprit DJ. When the story advances to the DJ confrontation he stops
    /// bobbing, plays "Surprise", taunts the player, and flies away via a
    /// jetpack, fading out as he goes.
    /// </summary>
    public sealed class DjCharacterController : MonoBehaviour
    {
        [Header("Animation")]
        [SerializeField] private Animator animator;
        [SerializeField] private string surpriseTrigger = "Surprise";
        [SerializeField] private string jetpackTrigger = "JetpackFly";

        [Header("Jetpack VFX")]
        [Tooltip("White smoke burst; play on jetpack ignition.")]
        [SerializeField] private ParticleSystem smokeVfx;
        [Tooltip("Hot-orange flame; play together with smoke.")]
        [SerializeField] private ParticleSystem flameVfx;

        [Header("Escape")]
        [SerializeField] private float surpriseHoldSeconds = 0.9f;
        [SerializeField] private float dialogueHoldSeconds = 3.8f;
        [SerializeField] private Vector3 escapeLiftoffDirection = new Vector3(0.15f, 1f, -0.2f);
        [SerializeField] private Vector3 escapeCruiseDirection = new Vector3(0.5f, 1f, -0.6f);
        [SerializeField] private float escapeLiftoffSpeed = 4.5f;
        [SerializeField] private float escapeCruiseSpeed = 16f;
        [SerializeField] private float escapeAccelDuration = 1.6f;
        [SerializeField] private float escapeDuration = 9f;
        [SerializeField] private float escapeFadeDuration = 1.5f;
        [SerializeField] private float escapeYawDegreesPerSec = 160f;

        [Header("Dialogue")]
        [SerializeField] private string speakerKey = "npc.dj.name";
        [SerializeField] private string tauntKey = "npc.dj.escape_taunt";

        private IStoryService _story;
        private IDialogueService _dialogue;
        private IHUDService _hud;
        private ILocalizationService _loc;
        /// <summary>
        /// Set on the first DjConfrontation, so repeated or later phase events cannot start a
        /// second escape.
        /// </summary>
        private bool _triggered;

        public void Init(IStoryService story, IDialogueService dialogue, IHUDService hud, ILocalizationService loc)
        {
            _story = story;
            _dialogue = dialogue;
            _hud = hud;
            _loc = loc;

            // Init has to run before the story reaches DjConfrontation, because a phase reached
            // earlier is not replayed here.
            _story.OnPhaseChanged += OnPhaseChanged;
        }

        public void Configure(Animator animator, ParticleSystem smokeVfx, ParticleSystem flameVfx)
        {
            this.animator = animator;
            this.smokeVfx = smokeVfx;
            this.flameVfx = flameVfx;
        }

        private void SafeTrigger(Animator a, string trigger)
        {
            if (a != null && !string.IsNullOrEmpty(trigger))
            {
                a.SetTrigger(trigger);
            }
        }

        private static void SafePlay(ParticleSystem p)
        {
            if (p != null) { p.Play(); }
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the story service from calling back into a destroyed object.
            if (_story != null) { _story.OnPhaseChanged -= OnPhaseChanged; }
        }

        private void OnPhaseChanged(StoryPhase phase)
        {
            if (_triggered || phase != StoryPhase.DjConfrontation) { return; }
            _triggered = true;
            StartCoroutine(EscapeSequence());
        }

        private IEnumerator EscapeSequence()
        {
            BobbingProp bobbing = GetComponent<BobbingProp>();
            // Only a BobbingProp on this same object is disabled; child objects keep theirs.
            if (bobbing != null) { bobbing.enabled = false; }

            SafeTrigger(animator, surpriseTrigger);
            yield return new WaitForSeconds(surpriseHoldSeconds);

            // Any dialogue already open is dismissed first, so the taunt replaces it.
            _dialogue?.Dismiss();
            string speaker = Loc(speakerKey, "DJ Süleyman");
            string taunt = Loc(tauntKey, "...henüz beni yakalayamadın! Jetpack AÇIK — elveda!");
            _dialogue?.Show(
                speaker,
                new[]
                {
                    taunt,
                },
                null);
            yield return new WaitForSeconds(dialogueHoldSeconds);

            _dialogue?.Dismiss();

            SafePlay(smokeVfx);
            SafePlay(flameVfx);
            SafeTrigger(animator, jetpackTrigger);

            // A quarter second passes between ignition and the first movement.
            yield return new WaitForSeconds(0.25f);

            Vector3 liftoff = escapeLiftoffDirection.normalized;
            Vector3 cruise = escapeCruiseDirection.normalized;
            Vector3 startScale = transform.localScale;

            // Only active renderers are collected. renderer.material hands back a per-renderer
            // copy, so fading does not alter shared material assets. Entries without a material
            // stay null and are skipped during the fade.
            Renderer[] renderers = GetComponentsInChildren<Renderer>(false);
            Material[] fadeMats = new Material[renderers.Length];
            Color[] startCols = new Color[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null || renderers[i].sharedMaterial == null) { continue; }
                fadeMats[i] = renderers[i].material;
                // Starting colors come from _BaseColor when the shader has it and from the main
                // color otherwise; the fade writes back to the same property.
                startCols[i] = fadeMats[i].HasProperty("_BaseColor")
                    ? fadeMats[i].GetColor("_BaseColor")
                    : fadeMats[i].color;
            }

            float elapsed = 0f;
            while (elapsed < escapeDuration)
            {
                float dt = Time.deltaTime;
                // accelT ramps from 0 to 1 over escapeAccelDuration, and a zero or negative
                // duration jumps straight to cruise. Example: at 0.8 s with a 1.6 s ramp, accelT
                // is 0.5, speed is 10.25 and the heading lies halfway between the liftoff and
                // cruise directions.
                float accelT = escapeAccelDuration > 0f ? Mathf.Clamp01(elapsed / escapeAccelDuration) : 1f;
                Vector3 currentDir = Vector3.Slerp(liftoff, cruise, accelT).normalized;
                float currentSpeed = Mathf.Lerp(escapeLiftoffSpeed, escapeCruiseSpeed, accelT);

                transform.position += currentDir * (currentSpeed * dt);
                transform.Rotate(Vector3.up, escapeYawDegreesPerSec * dt, Space.World);

                // Fading covers the last escapeFadeDuration seconds, which is 7.5 to 9 s with the
                // defaults; at 8.25 s, fadeT is 0.5, alpha is halved and scale is 0.65 of the
                // start. A fade longer than the whole flight starts at 0.
                float fadeStart = Mathf.Max(0f, escapeDuration - escapeFadeDuration);
                if (elapsed >= fadeStart)
                {
                    float fadeT = Mathf.InverseLerp(fadeStart, escapeDuration, elapsed);
                    float keep = 1f - fadeT;
                    transform.localScale = startScale * Mathf.Lerp(1f, 0.3f, fadeT);

                    for (int i = 0; i < renderers.Length; i++)
                    {
                        if (fadeMats[i] == null) { continue; }
                        Color c = startCols[i];
                        c.a *= keep;
                        if (fadeMats[i].HasProperty("_BaseColor"))
                        {
                            fadeMats[i].SetColor("_BaseColor", c);
                        }
                        else
                        {
                            fadeMats[i].color = c;
                        }
                    }
                }

                // elapsed grows after each frame's step, so the loop runs until accumulated frame
                // time reaches escapeDuration, and the last drawn frame may sit just short of a
                // full fade.
                elapsed += dt;
                yield return null;
            }

            // The sequence ends by deactivating the object, not destroying it, and the coroutine
            // stops with it.
            gameObject.SetActive(false);
        }

        private string Loc(string key, string fallback)
        {
            if (_loc == null) { return fallback; }
            string v = _loc.Get(key);
            // Uses the fallback when there is no service, when the service returns an empty
            // string, or when it echoes the key back, which is treated as a missing entry.
            return (!string.IsNullOrEmpty(v) && v != key) ? v : fallback;
        }
    }
}
