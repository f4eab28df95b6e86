using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// A pool float bobbing on the water. A water hit shoves it along the shot and dips it; the
    /// shove springs back to its rest spot.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PoolFloatBob : MonoBehaviour
    {
        [SerializeField] private float bobHeight = 0.06f;
        [SerializeField] private float bobSpeed = 1.6f;
        [SerializeField] private float hitPush = 0.25f;
        [SerializeField] private float settle = 3f;

        private Vector3 _rest;
        private Vector3 _push;
        private float _phase;

        private void Awake()
        {
            _rest = transform.localPosition;
            _phase = Random.Range(0f, Mathf.PI * 2f);
        }

        public void Hit(Vector3 dir)
        {
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (flat.sqrMagnitude > 0.0001f) flat = flat.normalized;
            _push += flat * hitPush + Vector3.down * hitPush * 0.5f;
        }

        private void Update()
        {
            _push = Vector3.Lerp(_push, Vector3.zero, Mathf.Clamp01(settle * Time.deltaTime));
            float bob = Mathf.Sin(Time.time * bobSpeed + _phase) * bobHeight;
            transform.localPosition = _rest + _push + Vector3.up * bob;
        }
    }
}
