// Stand-in for UnityEngine.Object and the asset types the game's data holds (no Unity on this machine).
// The Unity null (a destroyed object compares equal to null), deferred Destroy, Instantiate with reference
// remapping inside the cloned hierarchy, and the Find*ObjectByType family over the live scene objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceID;

        [NonSerialized] private string m_Name = "";
        [NonSerialized] private int m_InstanceID;
        [NonSerialized] internal bool destroyed;

        public Object() { m_InstanceID = ++s_NextInstanceID; }

        public string name { get => GetNameInternal(); set => SetNameInternal(value); }
        internal virtual string GetNameInternal() => m_Name;
        internal virtual void SetNameInternal(string value) => m_Name = value ?? "";
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override string ToString() => name;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        // ---- destruction ----

        /// <summary>Destroys the object at the end of the current frame (or after <paramref name="t"/> seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            if (obj is Transform) { Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead."); return; }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored and every object is destroyed at once. Unity refuses to
        /// destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            if (obj is Transform) { Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead."); return; }
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- instantiation ----

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Clone(original, parent, instantiateInWorldSpace, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone(original, parent, true, (position, rotation));
        public static Object Instantiate(Object original) => Clone(original, null, false, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, (position, rotation));

        private static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3, Quaternion)? pose)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // A non-scene object is copied with MemberwiseClone, a shallow copy. Its lists,
                // arrays and serializable class fields stay shared with the original, while
                // Unity's copy gives the clone its own serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.m_InstanceID = ++s_NextInstanceID;
                copy.destroyed = false;
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = Cloning.CloneHierarchy(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            Transform ct = clone.transform, st = sourceGo.transform;
            if (pose.HasValue)
            {
                ct.SetParent(parent, false);
                ct.SetPositionAndRotation(pose.Value.Item1, pose.Value.Item2);
            }
            else if (parent != null)
            {
                ct.SetParent(parent, false);
                if (worldSpace) ct.SetPositionAndRotation(st.position, st.rotation);
            }
            else
            {
                ct.localPosition = st.position;
                ct.localRotation = st.rotation;
            }
            Cloning.Finish(clone);
            return original is GameObject ? clone : map[original];
        }

        // ---- finding ----

        public static T FindFirstObjectByType<T>() where T : Object => (T)FindFirst(typeof(T), FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => (T)FindFirst(typeof(T), inactive);
        public static Object FindFirstObjectByType(Type type) => FindFirst(type, FindObjectsInactive.Exclude);
        public static Object FindFirstObjectByType(Type type, FindObjectsInactive inactive) => FindFirst(type, inactive);
        public static T FindAnyObjectByType<T>() where T : Object => (T)FindFirst(typeof(T), FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => (T)FindFirst(typeof(T), inactive);
        public static Object FindAnyObjectByType(Type type) => FindFirst(type, FindObjectsInactive.Exclude);
        public static Object FindAnyObjectByType(Type type, FindObjectsInactive inactive) => FindFirst(type, inactive);
        public static T FindObjectOfType<T>() where T : Object => (T)FindFirst(typeof(T), FindObjectsInactive.Exclude);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            (T)FindFirst(typeof(T), includeInactive ? FindObjectsInactive.Include : FindObjectsInactive.Exclude);
        public static Object FindObjectOfType(Type type) => FindFirst(type, FindObjectsInactive.Exclude);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindAll(typeof(T), FindObjectsInactive.Exclude, sortMode).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object =>
            FindAll(typeof(T), inactive, sortMode).Cast<T>().ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => FindAll(type, FindObjectsInactive.Exclude, sortMode).ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sortMode) =>
            FindAll(type, inactive, sortMode).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindObjectsByType<T>(includeInactive ? FindObjectsInactive.Include : FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        public static Object[] FindObjectsOfType(Type type) => FindObjectsByType(type, FindObjectsSortMode.None);

        private static Object FindFirst(Type type, FindObjectsInactive inactive) => FindAll(type, inactive, FindObjectsSortMode.None).FirstOrDefault();

        private static IEnumerable<Object> FindAll(Type type, FindObjectsInactive inactive, FindObjectsSortMode sortMode)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (inactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            if (sortMode == FindObjectsSortMode.InstanceID) found.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
            return found;
        }
    }

    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Both overloads only run the constructor. Unity's CreateInstance also calls Awake and
        /// OnEnable on the new object.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
        public static ScriptableObject CreateInstance(Type t) => (ScriptableObject)Activator.CreateInstance(t, true);
    }

    /// <summary>
    /// Holds none of Unity's clip data, such as length, channels or samples.
    /// </summary>
    public class AudioClip : Object { }
    public class RuntimeAnimatorController : Object { }
}
