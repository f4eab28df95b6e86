using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Idle bob for a prop or character (the DJ behind his decks): a gentle up-and-down about
    /// where it stood when enabled. Disable it before moving the object by other means.
    /// </summary>
    public sealed class BobbingProp : MonoBehaviour
    {
        [SerializeField] private float amplitude = 0.12f;
        [SerializeField] private float frequencyHz = 0.8f;

        private Vector3 _basePos;
        private float _startTime;

        private void OnEnable()
        {
            _basePos = transform.localPosition;
            _startTime = Time.time;
        }

        private void OnDisable() => transform.localPosition = _basePos;

        private void Update()
        {
            float y = Mathf.Sin((Time.time - _startTime) * frequencyHz * Mathf.PI * 2f) * amplitude;
            transform.localPosition = _basePos + Vector3.up * y;
        }
    }
}
