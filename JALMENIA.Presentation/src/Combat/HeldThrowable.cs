using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// The throwable shown in the player's hand (display only): a ball or a squashed balloon in the
    /// weapon's colour, held before the camera in first person or beside the body otherwise. A throw
    /// or a shot hides it for a moment, then it comes back.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class HeldThrowable : MonoBehaviour
    {
        private static readonly Vector3 FpLocal = new Vector3(0.26f, -0.24f, 0.5f);
        private static readonly Vector3 TpLocal = new Vector3(0.35f, 1.25f, 0.3f);
        private const float Size = 0.22f;
        private const float ReappearSeconds = 0.25f;

        private Transform _ball;
        private MeshRenderer _renderer;
        private float _hiddenFor;

        public void SetWeapon(Color projectileColor, bool isBalloon)
        {
            if (_ball == null) Build();
            _ball.localScale = isBalloon ? new Vector3(Size, Size * 0.8f, Size) : Vector3.one * Size;
            _renderer.sharedMaterial.color = projectileColor;
        }

        public void Tick(Transform player, Transform cameraOrNull, bool firstPerson, float dt)
        {
            if (_ball == null) Build();
            if (firstPerson && cameraOrNull != null)
                transform.SetPositionAndRotation(cameraOrNull.position + cameraOrNull.rotation * FpLocal, cameraOrNull.rotation);
            else if (player != null)
                transform.SetPositionAndRotation(player.position + player.rotation * TpLocal, player.rotation);
            if (_hiddenFor > 0f) _hiddenFor -= dt;
            _renderer.enabled = _hiddenFor <= 0f;
        }

        public void PlayThrow()
        {
            if (_ball == null) Build();
            _hiddenFor = ReappearSeconds;
            _renderer.enabled = false;
        }

        private void Build()
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "HeldBall";
            Collider col = go.GetComponent<Collider>();
            // Display only: the held ball must never block aim rays or the player.
            if (col != null) Destroy(col);
            _ball = go.transform;
            _ball.SetParent(transform, false);
            _ball.localScale = Vector3.one * Size;
            _renderer = go.GetComponent<MeshRenderer>();
            _renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "M_HeldThrowable" };
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
}
