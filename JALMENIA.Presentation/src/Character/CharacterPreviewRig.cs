/*
 * Renders a stripped, slowly spinning copy of a character into an off-screen texture for a UI
 * preview. Build or SetCharacter creates the rig on first use: a spin pivot at a fixed point high
 * above the origin, a camera drawing into a 512x640 render texture, and a point light. Each later
 * call instantiates a new model under the pivot, destroys the previous one, strips it to visuals
 * with CharacterModelBinder.StripToVisualOnly and moves the camera and light to frame its bounds.
 * Update turns the pivot every frame, and OnDestroy releases the texture.
 */
using JALMENIA.Core.Characters;
using UnityEngine;

namespace JALMENIA.Presentation.Character
{
    [DisallowMultipleComponent]
    public sealed class CharacterPreviewRig : MonoBehaviour
    {
        /// <summary>
        /// The pivot and the light start here, and FrameToBounds falls back to a box standing on
        /// this point.
        /// </summary>
        private static readonly Vector3 PreviewOrigin = new(0f, 6000f, 0f);

        private UnityEngine.Camera _cam;
        private RenderTexture    _rt;
        private Transform        _spin;
        private CharacterAppearance _appearance;
        /// <summary>
        /// AddYaw and the auto-spin both add to this angle; Quaternion.Euler accepts any value, so
        /// it is never wrapped.
        /// </summary>
        private float            _yaw = 160f;
        /// <summary>
        /// Degrees per second of unscaled time, so the preview keeps turning even when
        /// Time.timeScale is zero.
        /// </summary>
        float                   _autoSpin = 18f;
        private GameObject       _charInstance;
        private Light            _light;
        private bool             _built;

        public RenderTexture Texture => _rt;
        public bool IsBuilt => _built;

        public bool Build(GameObject visualsTemplate)
        {
            if (visualsTemplate == null) return false;
            EnsureRig();
            // worldPositionStays is false, so the copy is placed relative to the pivot;
            // SetCharacterInstance then zeroes its local position and rotation.
            var go = Instantiate(visualsTemplate, _spin, false);
            SetCharacterInstance(go);
            return _built;
        }

        public bool SetCharacter(GameObject modelPrefab, float scale, RuntimeAnimatorController controller)
        {
            if (modelPrefab == null) return false;
            EnsureRig();
            var go = Instantiate(modelPrefab, _spin, false);
            // The scale is set before framing, so the bounds and camera distance already include
            // it.
            go.transform.localScale = Vector3.one * scale;
            var anim = go.GetComponentInChildren<Animator>(true);
            if (anim != null)
            {
                if (controller != null) anim.runtimeAnimatorController = controller;
                // With root motion off, clip movement cannot drift the model away from the pivot
                // the camera is aimed at.
                anim.applyRootMotion = false;
            }
            SetCharacterInstance(go);
            return _built;
        }

        private void EnsureRig()
        {
            // The camera, texture and light are built once and reused; later calls only swap the
            // model.
            if (_built) return;

            var spin = new GameObject("PreviewChar");
            spin.transform.SetParent(transform, false);
            spin.transform.position = PreviewOrigin;
            _spin = spin.transform;
            _appearance = spin.AddComponent<CharacterAppearance>();

            // Portrait 512x640 with a 16-bit depth buffer; its 0.8 aspect ratio feeds the distance
            // math in FrameToBounds.
            _rt = new RenderTexture(512, 640, 16) { name = "RT_CharacterPreview" };
            _rt.Create();

            var camGo = new GameObject("PreviewCamera");
            camGo.transform.SetParent(transform, false);
            _cam = camGo.AddComponent<UnityEngine.Camera>();
            _cam.clearFlags      = CameraClearFlags.SolidColor;
            _cam.backgroundColor = new Color(0.13f, 0.32f, 0.52f, 1f);
            _cam.fieldOfView     = 30f;
            _cam.nearClipPlane   = 0.05f;
            _cam.targetTexture   = _rt;

            var lightGo = new GameObject("PreviewLight");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.position  = PreviewOrigin;
            lightGo.transform.rotation  = Quaternion.Euler(32f, 205f, 0f);
            var light = lightGo.AddComponent<Light>();
            _light = light;
            light.type      = LightType.Point;
            light.intensity = 0.7f;
            light.color     = new Color(1f, 0.97f, 0.9f);
            // The light only reaches objects on the pivot's layer.
            light.cullingMask = 1 << spin.layer;

            _built = true;
        }

        private void SetCharacterInstance(GameObject go)
        {
            // Destroy takes effect later, but framing reads only the new instance, so the old
            // model cannot skew the bounds.
            if (_charInstance != null) Destroy(_charInstance);
            _charInstance = go;
            go.name = "PreviewModel";
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            StripBehaviours(go);
            FrameToBounds(go);
        }

        public void ApplyLook(CharacterOption option)
        {
            // Before the rig exists there is no appearance component, and this call does nothing.
            _appearance?.Apply(option);
        }

        public void ApplyCosmetics(CosmeticItem hat, CosmeticItem glasses)
        {
            _appearance?.ApplyCosmetics(hat, glasses);
        }
        public void AddYaw(float degrees) => _yaw += degrees;

        private void Update()
        {
            if (!_built || _spin == null) return;
            // rotation = _yaw plus a slow auto-spin to keep the preview alive
            _yaw += _autoSpin * Time.unscaledDeltaTime;
            _spin.rotation = Quaternion.Euler(0f, _yaw, 0f);
        }

        private void FrameToBounds(GameObject character)
        {
            if (_cam == null) return;
            Vector3 center;
            Vector3 size;
            if (TryGetRenderBounds(character, out var bounds))
            {
                center = bounds.center;
                size = bounds.size;
            }
            else
            {
                // Used when no non-particle renderer exists: a 1x2x1 box standing on the preview
                // origin.
                center = PreviewOrigin + Vector3.up * 1f;
                size = new Vector3(1f, 2f, 1f);
            }

            float vFov = _cam.fieldOfView * Mathf.Deg2Rad * 0.5f;
            float aspect = (float)_rt.width / Mathf.Max(1, _rt.height);
            // halfW holds the vertical half-extent and halfH the horizontal one, each with an 18%
            // margin. Example: size (0.6, 1.8, 0.4) at 30° FOV gives tan 15° ≈ 0.268, distW ≈
            // 1.062 / 0.268 ≈ 3.96, distH ≈ 0.354 / 0.8 / 0.268 ≈ 1.65, so dist ≈ 3.96 + 0.2 =
            // 4.16.
            float halfW  = size.y * 0.5f * 1.18f;
            float halfH  = size.x * 0.5f * 1.18f;
            float distW  = halfW / Mathf.Max(0.001f, Mathf.Tan(vFov));
            float distH  = (halfH / Mathf.Max(0.01f, aspect)) / Mathf.Max(0.001f, Mathf.Tan(vFov));
            float dist   = Mathf.Max(distW, distH) + size.z * 0.5f;

            // The camera sits on the +Z side of the model and looks back along -Z at its center.
            _cam.transform.position = center + new Vector3(0f, 0f, dist);
            _cam.transform.LookAt(center);
            if (_light != null)
            {
                // The light keeps the rotation set in EnsureRig and is pushed back along its own
                // forward axis by the camera distance.
                _light.transform.position = center - _light.transform.forward * dist;
                _light.range = dist + size.magnitude;
            }
            _cam.farClipPlane = dist + Mathf.Max(10f, size.magnitude * 2f);
        }

        /// <summary>World-space union of renderer bounds (includes disabled meshes in prefab).</summary>
        private static bool TryGetRenderBounds(GameObject go, out Bounds bounds)
        {
            bounds = default;
            var renderers = go.GetComponentsInChildren<Renderer>(true);
            bool any = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                if (r == null) continue;
                if (r is ParticleSystemRenderer) continue;
                if (!any) { bounds = r.bounds; any = true; }
                else bounds.Encapsulate(r.bounds);
            }
            return any;
        }

        private static void StripBehaviours(GameObject go)
        {
            JALMENIA.Presentation.Character.CharacterModelBinder.StripToVisualOnly(go);
        }

        private void OnDestroy()
        {
            // The camera lets go of the texture before it is released and destroyed.
            if (_cam != null) _cam.targetTexture = null;
            if (_rt != null)
            {
                _rt.Release();
                Destroy(_rt);
                _rt = null;
            }
        }
    }
}
