// Stand-in for UnityEngine.GameObject: components, activity, tags, layers, and the static finders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_DontDestroyOnLoad;
        /// <summary>True while Instantiate builds the clone: no Awake/OnEnable until it is complete.</summary>
        [NonSerialized] internal bool m_Constructing;
        /// <summary>A prefab kept outside the scene (see EngineLoop.MarkAsPrefab): never active, never found.</summary>
        [NonSerialized] internal bool m_IsPrefab;
        [NonSerialized] private string m_Tag = "Untagged";
        [NonSerialized] private int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        /// <summary>
        /// Creates the object with these components. The Transform is a plain <see cref="Transform"/> unless one of
        /// <paramref name="components"/> derives from Transform (RectTransform does): that type is then made the
        /// object's transform. This is the hook through which the UI stand-in's RectTransform plugs in.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components?.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            var tr = (Transform)Activator.CreateInstance(transformType, true);
            tr.m_GameObject = this;
            m_Components.Add(tr);
            EngineLoop.Register(this);
            if (components == null) return;
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Transform transform, bool constructing)
        {
            this.name = name;
            m_Constructing = constructing;
            transform.m_GameObject = this;
            m_Components.Add(transform);
            EngineLoop.Register(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        public Scene scene => transform.root.gameObject.m_DontDestroyOnLoad ? Scene.DontDestroyOnLoadScene : SceneManager.GetActiveScene();
        public bool isStatic { get; set; }

        /// <summary>
        /// Any string is stored as the tag here, and null or empty becomes "Untagged"; Unity throws
        /// when the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        /// <summary>
        /// Undefined tags simply compare unequal here; Unity logs an error for a tag that is not
        /// defined.
        /// </summary>
        public bool CompareTag(string t) => m_Tag == t;
        /// <summary>
        /// Any int is kept here; Unity only accepts layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || m_Constructing || m_IsPrefab) return false;
                Transform p = transform.parent;
                return m_ActiveSelf && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.HierarchyActiveChanged(this, now);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return null;
                return ReplaceTransform((Transform)Activator.CreateInstance(type, true));
            }
            if (Attribute.IsDefined(type, typeof(DisallowMultipleComponent), true) && m_Components.Any(c => !c.destroyed && SameDisallowRoot(c.GetType(), type)))
            {
                Debug.LogError($"Can't add component '{type.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null && !r.IsAbstract) AddComponent(r);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        private static bool SameDisallowRoot(Type existing, Type added)
        {
            // The component type that carries the attribute and every type derived from it count as one.
            Type root = added;
            while (root.BaseType != null && Attribute.IsDefined(root.BaseType, typeof(DisallowMultipleComponent), true)) root = root.BaseType;
            return root.IsAssignableFrom(existing);
        }

        private Transform ReplaceTransform(Transform nt)
        {
            Transform old = transform;
            nt.m_GameObject = this;
            nt.CopyFrom(old);
            m_Components[0] = nt;
            old.destroyed = true;
            return nt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string typeName) => m_Components.FirstOrDefault(c => c.GetType().Name == typeName);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(m_Components.OfType<T>()); }
        public Component[] GetComponents(Type type) => m_Components.Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (GameObject go in Walk(this, includeInactive))
            {
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(this, includeInactive).SelectMany(g => g.m_Components.OfType<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Walk(this, includeInactive).SelectMany(g => g.m_Components.Where(type.IsInstanceOfType)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.m_Components.OfType<T>());
            return list.ToArray();
        }

        /// <summary>This object and its descendants, depth first (inactive ones skipped unless asked for).</summary>
        internal static IEnumerable<GameObject> Walk(GameObject root, bool includeInactive)
        {
            if (!includeInactive && !root.activeInHierarchy) yield break;
            yield return root;
            foreach (Transform child in root.transform.m_Children.ToArray())
                foreach (GameObject g in Walk(child.gameObject, includeInactive))
                    yield return g;
        }

        // ---- messages ----

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored here, so a missing receiver is silent even with
            // RequireReceiver; Unity logs an error in that case.
            foreach (MonoBehaviour mb in m_Components.OfType<MonoBehaviour>().ToArray())
                EngineLoop.CallMessage(mb, methodName, value);
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (GameObject g in Walk(this, false).ToArray()) g.SendMessage(methodName, value, options);
        }

        // ---- static finders ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string head = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in EngineLoop.AllGameObjects())
                {
                    if (root.transform.parent != null || root.name != head || !root.activeInHierarchy) continue;
                    if (slash < 0) return root;
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) =>
            EngineLoop.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.CompareTag(tag));
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.AllGameObjects().Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray();

        /// <summary>A primitive with its collider. Rendering stand-ins add their mesh components in <see cref="OnPrimitiveCreated"/>.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // Plane and Quad get a BoxCollider flattened on one axis in this stub; Unity gives
                // these primitives a MeshCollider.
                case PrimitiveType.Plane: go.AddComponent<BoxCollider>().size = new Vector3(10f, 0f, 10f); break;
                case PrimitiveType.Quad: go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f); break;
            }
            OnPrimitiveCreated(go, type);
            return go;
        }

        /// <summary>Hook for the rendering stand-in (MeshFilter/MeshRenderer); implement in another partial file.</summary>
        static partial void OnPrimitiveCreated(GameObject go, PrimitiveType type);
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
