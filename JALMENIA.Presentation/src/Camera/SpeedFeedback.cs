using UnityEngine;

namespace JALMENIA.Presentation.Camera
{
    /// <summary>
    /// Speed feedback = <b>camera FOV widen only when running / dashing fast</b>. The followed body's horizontal speed is mapped
    /// between the run and dash speeds to an eased level, which is handed to <see cref="SimpleFollowCamera"/> as an additive FOV bonus.
    /// Runs after the follow camera; no effect while spectating. No static/global mutable state.
    /// </summary>
    [RequireComponent(typeof(SimpleFollowCamera))]
    [DefaultExecutionOrder(120)]
    public sealed class SpeedFeedback : MonoBehaviour
    {
        [Header("Speed window (horizontal m/s)")]
        [Tooltip("Below this speed there is no effect.")]
        [SerializeField] private float runSpeed = 4.5f;
        [Tooltip("At/above this speed (a dash) the effect is at full strength.")]
        [SerializeField] private float dashSpeed = 11f;

        [Header("Punch")]
        [Tooltip("Max additive FOV (degrees) at full speed.")]
        [SerializeField] private float maxFovPunch = 11f;
        [Tooltip("How fast the effect eases toward its target (higher = snappier).")]
        [SerializeField] private float responsiveness = 8f;

        private SimpleFollowCamera _follow;
        private Rigidbody _body;
        private Transform _bodyTr;
        private float _level;

        void Awake()
        {
            _follow = GetComponent<SimpleFollowCamera>();
        }

        void LateUpdate()
        {
            float target = 0f;
            // While spectating the target level is zero, so the bonus eases back out instead of
            // dropping at once.
            if (_follow != null && !_follow.IsSpectating)
            {
                ResolveBody();
                if (_body != null)
                {
                    Vector3 v = _body.linearVelocity;
                    float horiz = new Vector2(v.x, v.z).magnitude;
                    // Example: at 7.75 m/s, halfway between 4.5 and 11, the target is 0.5, which
                    // gives a 5.5° bonus at full ease.
                    target = Mathf.Clamp01(Mathf.InverseLerp(runSpeed, dashSpeed, horiz));
                }
            }

            // The step grows with the gap, so large changes close quickly and small ones settle
            // gently; the 0.15 floor keeps the last part from stalling.
            _level = Mathf.MoveTowards(_level, target, Time.deltaTime * responsiveness * Mathf.Max(0.15f, Mathf.Abs(target - _level) + 0.15f));

            _follow?.SetSpeedFovBonus(_level * maxFovPunch);
        }

        private void ResolveBody()
        {
            Transform t = _follow != null ? _follow.Target : null;
            // The Rigidbody lookup only runs when the followed transform changes or the cached
            // body is gone.
            if (t == _bodyTr && _body != null)
            {
                return;
            }

            _bodyTr = t;
            _body = t != null ? t.GetComponentInChildren<Rigidbody>() : null;
        }
    }
}
