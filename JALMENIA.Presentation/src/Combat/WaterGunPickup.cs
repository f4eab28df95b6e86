using System.Collections.Generic;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// A water gun lying on the ground on its own trigger. Every frame a player touches it, the gun is
    /// offered to that player's ThrowController, which decides whether to take it; once taken the
    /// pickup is consumed. Shows the visual profile's pickup model, else a simple block in the kind's
    /// colour, slowly turning.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    [DisallowMultipleComponent]
    public sealed class WaterGunPickup : MonoBehaviour
    {
        [SerializeField] private WaterGunKind kind = WaterGunKind.Rifle;
        [SerializeField] private float spinDegreesPerSecond = 90f;

        private readonly List<Collider> _touching = new List<Collider>();
        private Transform _visual;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
            BuildVisual();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player") && !_touching.Contains(other)) _touching.Add(other);
        }

        private void OnTriggerExit(Collider other) => _touching.Remove(other);

        private void Update()
        {
            if (_visual != null) _visual.localRotation = Quaternion.Euler(0f, spinDegreesPerSecond * Time.deltaTime, 0f) * _visual.localRotation;
            for (int i = _touching.Count - 1; i >= 0; i--)
            {
                Collider c = _touching[i];
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) { _touching.RemoveAt(i); continue; }
                ThrowController owner = ControllerFor(c.transform);
                if (owner != null && owner.isActiveAndEnabled) owner.OfferGroundGun(kind, this);
            }
        }

        /// <summary>Taken by a player: the pickup disappears.</summary>
        public void Consume()
        {
            _touching.Clear();
            gameObject.SetActive(false);
        }

        // The controller bound to the touching body (it may sit on another object, e.g. the scope).
        private static ThrowController ControllerFor(Transform body)
        {
            foreach (ThrowController tc in Object.FindObjectsByType<ThrowController>(FindObjectsSortMode.None))
            {
                Transform b = tc.BoundPlayer;
                if (b != null && (body == b || body.IsChildOf(b))) return tc;
            }
            return null;
        }

        private void BuildVisual()
        {
            var provider = Object.FindFirstObjectByType<WaterGunVisualProvider>();
            WaterGunVisualProfile.Entry entry = provider != null && provider.Profile != null ? provider.Profile.Find(kind) : null;
            GameObject model;
            if (entry != null && entry.Model != null)
            {
                model = Object.Instantiate(entry.Model);
                model.transform.SetParent(transform, false);
                model.transform.localPosition = entry.PickupPosition;
                model.transform.localRotation = Quaternion.Euler(entry.PickupEuler);
                model.transform.localScale = Vector3.one * entry.PickupScale;
            }
            else
            {
                model = GameObject.CreatePrimitive(PrimitiveType.Cube);
                model.transform.SetParent(transform, false);
                model.transform.localPosition = new Vector3(0f, 0.4f, 0f);
                model.transform.localScale = new Vector3(0.14f, 0.18f, 0.6f);
                Color c = kind == WaterGunKind.Pistol ? new Color(0.2f, 0.78f, 0.45f)
                    : kind == WaterGunKind.Sniper ? new Color(0.58f, 0.32f, 0.9f) : new Color(0.2f, 0.55f, 0.95f);
                model.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = c };
            }
            model.name = "PickupModel";
            // Only the pickup's own trigger may register touches.
            foreach (Collider col in model.GetComponentsInChildren<Collider>(true)) Destroy(col);
            _visual = model.transform;
        }
    }
}
