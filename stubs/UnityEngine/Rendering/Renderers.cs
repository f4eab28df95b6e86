// Stand-in for Unity's renderers (Renderer, MeshRenderer, LineRenderer), meshes and the look of primitive objects. Renderers
// hold their materials, flags and property block; bounds come from the mesh (or line points) and the transform.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = Array.Empty<Material>();
        private bool m_Instanced;
        private readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        /// <summary>
        /// True whenever the renderer is enabled and its object is active. In Unity it is true only
        /// while some camera actually sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { m_Materials = new[] { value }; m_Instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>(); m_Instanced = false; }
        }

        /// <summary>The renderer's own copy of its materials, made on first use as in Unity.</summary>
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        private void Instance()
        {
            if (m_Instanced) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null)
                    m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Instanced = true;
        }

        public void SetPropertyBlock(MaterialPropertyBlock block) { if (block != null) block.CopyTo(m_Block); else m_Block.Clear(); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => m_Block.CopyTo(dest);
        public bool HasPropertyBlock() => !m_Block.isEmpty;

        /// <summary>World-space box around what the renderer draws.</summary>
        public Bounds bounds => WorldBounds(LocalBounds());

        public Bounds localBounds => LocalBounds();

        internal virtual Bounds LocalBounds()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }

        internal Bounds WorldBounds(Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            var b = new Bounds(transform.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                b.Encapsulate(transform.TransformPoint(c + corner));
            }
            return b;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int vertexCount => vertices.Length;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// mesh gives the shared mesh itself, unlike Unity, which makes and returns the filter's
        /// own copy on first use, so edits here change every user of that mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public float widthMultiplier { get; set; } = 1f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) { m_Positions.Clear(); m_Positions.AddRange(positions); }

        /// <summary>
        /// These points always go through the transform in bounds, even when useWorldSpace is true;
        /// Unity takes world-space points as already in world space.
        /// </summary>
        internal override Bounds LocalBounds()
        {
            if (m_Positions.Count == 0) return default;
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (Vector3 p in m_Positions) b.Encapsulate(p);
            return b;
        }
    }

    public sealed partial class GameObject
    {
        private static readonly Dictionary<PrimitiveType, Mesh> s_PrimitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        private static Material s_DefaultMaterial;

        // A primitive gets its mesh and a MeshRenderer with the default material, as Unity builds it.
        static partial void OnPrimitiveCreated(GameObject go, PrimitiveType type)
        {
            go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMesh(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = s_DefaultMaterial ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };
        }

        private static Mesh PrimitiveMesh(PrimitiveType type)
        {
            if (s_PrimitiveMeshes.TryGetValue(type, out Mesh m)) return m;
            Vector3 size = type switch
            {
                PrimitiveType.Capsule => new Vector3(1f, 2f, 1f),
                PrimitiveType.Cylinder => new Vector3(1f, 2f, 1f),
                PrimitiveType.Plane => new Vector3(10f, 0f, 10f),
                PrimitiveType.Quad => new Vector3(1f, 1f, 0f),
                _ => Vector3.one,
            };
            m = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            s_PrimitiveMeshes[type] = m;
            return m;
        }
    }
}
