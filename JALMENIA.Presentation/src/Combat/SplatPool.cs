using System.Collections.Generic;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Water splats left where shots and throwables land: a fixed pool of tinted quads laid flat on
    /// the hit surface (optionally riding on the hit object); the oldest splat is reused when the
    /// pool is full.
    /// </summary>
    public static class SplatPool
    {
        private const int Capacity = 48;
        private static readonly List<MeshRenderer> Splats = new List<MeshRenderer>();
        private static int _next;

        public static void Splat(Vector3 point, Vector3 normal, Color tint, Transform attachToOrNull, float scale)
        {
            MeshRenderer r = Take();
            Transform t = r.transform;
            if (normal.sqrMagnitude < 0.0001f) normal = Vector3.up;
            normal = normal.normalized;
            t.SetParent(null, false);
            // Lifted off the surface so it doesn't z-fight; the quad's face points out along the normal.
            t.SetPositionAndRotation(point + normal * 0.02f, Quaternion.LookRotation(-normal));
            t.localScale = Vector3.one * scale;
            if (attachToOrNull != null) t.SetParent(attachToOrNull, true);
            r.sharedMaterial.color = tint;
            r.gameObject.SetActive(true);
        }

        private static MeshRenderer Take()
        {
            // Entries destroyed with their parent (e.g. a splat riding a removed player) are rebuilt.
            Splats.RemoveAll(s => s == null);
            if (Splats.Count < Capacity)
            {
                MeshRenderer fresh = Build();
                Splats.Add(fresh);
                return fresh;
            }
            _next %= Splats.Count;
            return Splats[_next++];
        }

        private static MeshRenderer Build()
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "WaterSplat";
            Collider col = go.GetComponent<Collider>();
            // Splats must never block shots, throws or players.
            if (col != null) Object.Destroy(col);
            MeshRenderer r = go.GetComponent<MeshRenderer>();
            Shader sh = Shader.Find("Sprites/Default") ?? Shader.Find("Standard");
            r.sharedMaterial = new Material(sh) { name = "M_WaterSplat" };
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return r;
        }
    }
}
