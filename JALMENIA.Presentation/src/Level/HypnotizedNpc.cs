/*
 * Rocks an object side to side around its local z axis and shows an optional indicator while the
 * story is in Investigation or DjConfrontation. Init subscribes to phase changes and applies the
 * current phase at once. Update adds a sine rotation on top of the rotation captured in Awake.
 */
using JALMENIA.Core.Story;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// The hypnotised guests' visible tell. Lives on each dancing NPC.
    /// While the guests are hypnotised they sway as if entranced, and an
    /// optional spiral indicator appears above them.
    /// </summary>
    public sealed class HypnotizedNpc : MonoBehaviour
    {
        [Tooltip("Visual indicator (e.g. spiral disc) shown only while hypnotised.")]
        [SerializeField] private GameObject spiralIndicator;

        [SerializeField] private float swayAngleDeg = 6f;
        [SerializeField] private float swayHz = 0.55f;
        [SerializeField] private float phaseOffset;

        private IStoryService _story;
        private Quaternion _baseRot;
        private bool _active;

        private void Awake()
        {
            _baseRot = transform.localRotation;
            if (spiralIndicator != null) { spiralIndicator.SetActive(false); }
        }

        public void Init(IStoryService story, float phase = 0f)
        {
            _story = story;
            phaseOffset = phase;
            _story.OnPhaseChanged += OnPhaseChanged;
            OnPhaseChanged(_story.Phase);
        }

        private void OnDestroy()
        {
            if (_story != null) { _story.OnPhaseChanged -= OnPhaseChanged; }
        }

        private void OnPhaseChanged(StoryPhase phase)
        {
            // Leaving those phases restores the captured rotation, so no sway angle is left
            // behind.
            _active = phase == StoryPhase.Investigation || phase == StoryPhase.DjConfrontation;
            if (spiralIndicator != null) { spiralIndicator.SetActive(_active); }
            if (!_active) { transform.localRotation = _baseRot; }
        }

        private void Update()
        {
            if (!_active) { return; }
            // The defaults give ±6 degrees with a period of about 1.8 s; phaseOffset shifts each
            // NPC in time so they do not sway in unison.
            float angle = Mathf.Sin((Time.time + phaseOffset) * swayHz * Mathf.PI * 2f) * swayAngleDeg;
            transform.localRotation = _baseRot * Quaternion.Euler(0f, 0f, angle);
        }
    }
}
