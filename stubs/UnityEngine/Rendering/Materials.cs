// Stand-in for Unity's shaders, materials, material property blocks and render textures: they hold the
// values set on them (colours, floats, textures, keywords) so scripts can read them back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();

        private readonly HashSet<string> m_Properties;

        private Shader(string name, params string[] properties)
        {
            this.name = name;
            m_Properties = new HashSet<string>(properties);
        }

        /// <summary>
        /// The built-in render pipeline's shaders (Standard, Sprites, Unlit, Legacy, Particles, TextMeshPro) are
        /// found; other pipelines' shaders are not part of this build and give null, as Unity does.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (s_Found.TryGetValue(name, out Shader s)) return s;
            string[] props;
            // Only the names listed for each shader count for HasProperty. Unity's Standard shader
            // also has properties such as _Cutoff and _BumpMap, for which HasProperty gives false
            // here.
            if (name == "Standard") props = new[] { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_EmissionColor" };
            else if (name.StartsWith("TextMeshPro/")) props = new[] { "_FaceColor", "_MainTex", "unity_GUIZTestMode", "_OutlineColor" };
            else if (name.StartsWith("Sprites/") || name.StartsWith("Unlit/") || name.StartsWith("Legacy Shaders/") || name.StartsWith("Particles/") || name.StartsWith("UI/"))
                props = new[] { "_Color", "_MainTex", "_TintColor" };
            else return null;
            s = new Shader(name, props);
            s_Found[name] = s;
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (s_Ids.TryGetValue(name, out int id)) return id;
            id = s_Names.Count + 1;
            s_Ids[name] = id;
            s_Names.Add(name);
            return id;
        }

        internal static string NameOf(int id) => id > 0 && id <= s_Names.Count ? s_Names[id - 1] : "#" + id;
        internal bool Has(string property) => m_Properties.Contains(property);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
            foreach (var kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
            foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
            foreach (var kv in source.m_Tags) m_Tags[kv.Key] = kv.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Shader shader { get; set; }
        /// <summary>
        /// The queue is fixed at 2000 for every shader, whereas in Unity it comes from the shader,
        /// for example 3000 for Sprites/Default.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public string[] shaderKeywords => new List<string>(m_Keywords).ToArray();

        public bool HasProperty(string name) => shader != null && shader.Has(name);
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id));

        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.NameOf(id), value);
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : (name == "_Color" && HasProperty(name) ? Color.white : default);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);
        /// <summary>
        /// A float that was never set gives 0 here, while Unity gives the shader's declared
        /// default, for example 0.5 for the Standard shader's _Glossiness; colours other than
        /// _Color likewise fall back to all zero rather than the shader default.
        /// </summary>
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float f) ? f : 0f;
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int id, int value) => SetFloat(id, value);
        public int GetInt(string name) => (int)GetFloat(name);

        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public void SetTexture(int id, Texture value) => SetTexture(Shader.NameOf(id), value);
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string value) => m_Tags[tag] = value;
        /// <summary>
        /// searchFallbacks is ignored and only tags set through SetOverrideTag are found, while
        /// Unity also returns the shader's own tags such as RenderType.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks) => m_Tags.TryGetValue(tag, out string v) ? v : "";
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.NameOf(id), value);
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : default;
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);
        public float GetFloat(int id) => m_Floats.TryGetValue(Shader.NameOf(id), out float f) ? f : 0f;
        public void Clear() { m_Colors.Clear(); m_Floats.Clear(); }
        public bool isEmpty => m_Colors.Count == 0 && m_Floats.Count == 0;

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.Clear();
            foreach (var kv in m_Colors) other.m_Colors[kv.Key] = kv.Value;
            foreach (var kv in m_Floats) other.m_Floats[kv.Key] = kv.Value;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public int depth { get; set; }
        public bool IsCreated() => m_Created;
        public bool Create() { m_Created = true; return true; }
        public void Release() => m_Created = false;
        private bool m_Created;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}
