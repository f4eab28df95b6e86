// Stand-in for Unity's player loop: the host drives frames with EngineLoop.Step(). Keeps the live objects,
// runs the MonoBehaviour lifecycle (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable,
// OnDestroy), coroutines, Invoke, physics steps, deferred destroys and scene reloads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
#pragma warning disable SYSLIB0050 // FieldAttributes.NotSerialized: how [NonSerialized] shows on a field
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Length of one frame in seconds (unscaled); the host sets it. Default 1/60 s.</summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        /// <summary>Each frame after time advanced, before FixedUpdate/Update (input devices latch their state here).</summary>
        public static event Action BeforeUpdate;
        /// <summary>Each frame after LateUpdate (cameras render here).</summary>
        public static event Action AfterUpdate;
        /// <summary>Raised by <see cref="Reset"/> before it clears everything, so other stand-in parts drop their state.</summary>
        public static event Action Resetting;

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<(Object obj, float due)> s_PendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();

        private sealed class InvokeEntry { public MonoBehaviour mb; public string name; public float due, repeat; }
        private enum Phase { Fixed, Update, EndOfFrame }

        // ---- frames ----

        private static readonly MainThreadContext s_Context = new MainThreadContext();

        /// <summary>
        /// Makes the loop's SynchronizationContext current on the calling thread for good (a host's main thread).
        /// Without it, the context is current only while Step runs.
        /// </summary>
        public static void InstallSynchronizationContext()
        {
            s_Context.m_ThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            s_Context.m_ThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try { RunFrame(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        private static void RunFrame()
        {
            float dt = Time.captureDeltaTime > 0f ? Time.captureDeltaTime : FrameDeltaTime;
            Time.frameCount++;
            Time.s_UnscaledDeltaTime = dt;
            Time.s_UnscaledTime += dt;
            Time.s_DeltaTime = MathF.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;

            Raise(BeforeUpdate);
            RunStarts();
            float fdt = Time.fixedDeltaTime;
            while (Time.s_FixedTime + fdt <= Time.s_Time + 1e-5f)
            {
                Time.s_FixedTime += fdt;
                Time.s_InFixedStep = true;
                try
                {
                    RunStarts();
                    CallAll("FixedUpdate");
                    Physics.Simulate(fdt);
                    ResumeCoroutines(Phase.Fixed);
                }
                finally { Time.s_InFixedStep = false; }
            }
            RunStarts();
            CallAll("Update");
            s_Context.Pump();
            RunInvokes();
            ResumeCoroutines(Phase.Update);
            CallAll("LateUpdate");
            Raise(AfterUpdate);
            ResumeCoroutines(Phase.EndOfFrame);
            // Deferred destroys run after AfterUpdate, where cameras render. Unity destroys after
            // the Update loop but always before rendering, so here a destroyed object still
            // appears in the frame it was destroyed in.
            ProcessDestroys();
            ProcessSceneLoad();
        }

        /// <summary>Runs <paramref name="frames"/> frames.</summary>
        public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }

        /// <summary>Runs frames until <paramref name="seconds"/> of unscaled time have passed.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds - 1e-5f;
            while (Time.unscaledTime < end) Step();
        }

        /// <summary>
        /// Destroys every object (also those kept with DontDestroyOnLoad), drops coroutines, invokes and pending work,
        /// and sets Time back to zero. PlayerPrefs, the hooks above and SceneManager's loader stay.
        /// </summary>
        public static void Reset()
        {
            Raise(Resetting);
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.destroyed && go.transform.m_Parent == null) DestroyNow(go);
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            s_DeferredAwake.Clear();
            s_Context.Clear();
            Time.ResetAll();
            // Random restarts from a fixed seed, so every run after a Reset repeats the same
            // sequence. Unity seeds its generator differently on each run.
            Random.InitState(Random.DefaultSeed);
            Physics.ResetWorld();
            SceneManager.ResetState();
            Application.ResetState();
        }

        private static int s_SceneBuildDepth;
        private static readonly List<MonoBehaviour> s_DeferredAwake = new List<MonoBehaviour>();

        /// <summary>
        /// Builds a scene as Unity loads one: the objects <paramref name="build"/> creates get no Awake/OnEnable
        /// until it returns; then every active one is woken, in [DefaultExecutionOrder] order (creation order
        /// among equals). SceneManager's reloads run the host's loader inside this too.
        /// </summary>
        public static void BuildScene(Action build)
        {
            s_SceneBuildDepth++;
            try { build(); }
            finally { s_SceneBuildDepth--; }
            if (s_SceneBuildDepth > 0) return;
            MonoBehaviour[] batch = s_DeferredAwake.OrderBy(mb => OrderOf(mb.GetType())).ToArray();
            s_DeferredAwake.Clear();
            foreach (MonoBehaviour mb in batch)
                if (!mb.destroyed && !mb.m_Awakened && mb.gameObject.activeInHierarchy) Awaken(mb);
        }

        private static void Defer(MonoBehaviour mb)
        {
            if (!s_DeferredAwake.Contains(mb)) s_DeferredAwake.Add(mb);
        }

        /// <summary>Calls a message (OnGUI, OnApplicationPause, OnApplicationQuit...) on every active, enabled MonoBehaviour.</summary>
        public static void Broadcast(string methodName, object arg = null)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.isActiveAndEnabled) CallMessage(mb, methodName, arg);
        }

        /// <summary>
        /// Takes a GameObject hierarchy out of the scene to serve as a prefab: it never runs (no Awake, Update...)
        /// and Find calls do not see it; Instantiate makes live copies of it. Call it right after building the
        /// prefab's objects (components already awake get OnDisable).
        /// </summary>
        public static void MarkAsPrefab(GameObject root)
        {
            bool was = root.activeInHierarchy;
            root.m_IsPrefab = true;
            if (was) HierarchyActiveChanged(root, false);
        }

        private static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go) => s_GameObjects.Add(go);
        internal static GameObject[] AllGameObjects() => s_GameObjects.Where(g => !g.destroyed && !g.transform.root.gameObject.m_IsPrefab).ToArray();
        internal static int RootIndex(Transform t) => s_GameObjects.Where(g => !g.destroyed && g.transform.m_Parent == null).ToList().IndexOf(t.gameObject);

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            c.OnAddedInternal();
            if (!(c is MonoBehaviour mb)) return;
            if (s_SceneBuildDepth > 0) Defer(mb);
            else if (c.gameObject.activeInHierarchy) Awaken(mb);
        }

        private static void Awaken(MonoBehaviour mb)
        {
            mb.m_Awakened = true;
            InsertBehaviour(mb);
            CallMessage(mb, "Awake");
            if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        private static void InsertBehaviour(MonoBehaviour mb)
        {
            int order = OrderOf(mb.GetType());
            int i = s_Behaviours.Count;
            while (i > 0 && OrderOf(s_Behaviours[i - 1].GetType()) > order) i--;
            s_Behaviours.Insert(i, mb);
        }

        private static int OrderOf(Type t)
        {
            if (!s_Order.TryGetValue(t, out int o))
                s_Order[t] = o = (t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order) ?? 0;
            return o;
        }

        internal static void Enable(MonoBehaviour mb)
        {
            mb.m_OnEnableCalled = true;
            CallMessage(mb, "OnEnable");
            if (!mb.m_Started && !s_PendingStart.Contains(mb)) s_PendingStart.Add(mb);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            CallMessage(mb, "OnDisable");
        }

        /// <summary>The object's activeInHierarchy changed: Awake/OnEnable or OnDisable down its active subtree.</summary>
        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour mb)) continue;
                if (active)
                {
                    if (!go.activeInHierarchy) return;
                    if (!mb.m_Awakened && s_SceneBuildDepth > 0) Defer(mb);
                    else if (!mb.m_Awakened) Awaken(mb);
                    else if (mb.enabled) Enable(mb);
                }
                else
                {
                    if (mb.m_Awakened && mb.enabled) Disable(mb);
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && !child.gameObject.destroyed) HierarchyActiveChanged(child.gameObject, active);
        }

        private static void RunStarts()
        {
            for (int guard = 0; s_PendingStart.Count > 0 && guard < 100; guard++)
            {
                MonoBehaviour[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.destroyed || mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    if (CallMessage(mb, "Start") is IEnumerator e && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
                }
            }
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) CallMessage(mb, message);
        }

        /// <summary>Finds a message method the way Unity does: any visibility, declared on the type or a base.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo m)) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            s_Methods[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a message on a behaviour; an exception is logged and the loop goes on, as in Unity.</summary>
        internal static object CallMessage(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return null;
                return m.Invoke(mb, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // ---- coroutines ----

        internal static void StartCoroutineNow(Coroutine co)
        {
            s_Coroutines.Add(co);
            Advance(co);
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!more) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.m_ResumeTime = Time.time + w.m_Seconds;
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Owner.m_Coroutines.Remove(co);
            s_Coroutines.Remove(co);
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Owner.destroyed) { Finish(co); continue; }
                if (!IsReady(co, phase)) continue;
                co.m_Wait = null;
                Advance(co);
            }
        }

        private static bool IsReady(Coroutine co, Phase phase)
        {
            switch (co.m_Wait)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForSeconds _: return phase == Phase.Update && Time.frameCount > co.m_YieldFrame && Time.time >= co.m_ResumeTime;
                case CustomYieldInstruction c: return phase == Phase.Update && Time.frameCount > co.m_YieldFrame && !c.keepWaiting;
                case Coroutine other: return phase == Phase.Update && other.m_Done;
                default: return phase == Phase.Update && Time.frameCount > co.m_YieldFrame;
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat) =>
            s_Invokes.Add(new InvokeEntry { mb = mb, name = name, due = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string name) =>
            s_Invokes.RemoveAll(e => e.mb == (object)mb && (name == null || e.name == name));
        internal static bool IsInvoking(MonoBehaviour mb, string name) =>
            s_Invokes.Any(e => e.mb == (object)mb && (name == null || e.name == name));

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.OrderBy(x => x.due).ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.mb.destroyed) { s_Invokes.Remove(e); continue; }
                if (Time.time < e.due) continue;
                if (e.repeat > 0f) e.due += e.repeat; else s_Invokes.Remove(e);
                CallMessage(e.mb, e.name);
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float t) => s_PendingDestroy.Add((obj, Time.time + t));

        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = s_PendingDestroy.Where(p => p.due <= Time.time + 1e-6f).ToList();
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.due <= Time.time + 1e-6f);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyTree(go, go.activeInHierarchy);
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    go.transform.m_Parent = null;
                    break;
                case Component c:
                    DestroyComponent(c, c.gameObject != null && c.gameObject.activeInHierarchy);
                    c.gameObject?.m_Components.Remove(c);
                    break;
                default:
                    // Any other Object, a ScriptableObject for one, is only flagged as destroyed
                    // here and gets no OnDisable or OnDestroy. Unity sends both to a
                    // ScriptableObject that is destroyed.
                    obj.destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go, bool active)
        {
            for (int i = go.m_Components.Count - 1; i >= 1; i--) DestroyComponent(go.m_Components[i], active);
            foreach (Transform child in go.transform.m_Children.ToArray())
                DestroyTree(child.gameObject, active && child.gameObject.m_ActiveSelf);
            go.m_Components.RemoveRange(1, go.m_Components.Count - 1);
            go.transform.destroyed = true;
            go.destroyed = true;
            s_GameObjects.Remove(go);
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (active && mb.m_Awakened && mb.enabled) Disable(mb);
                mb.StopAllCoroutines();
                CancelInvoke(mb, null);
                if (mb.m_Awakened) CallMessage(mb, "OnDestroy");
                s_Behaviours.Remove(mb);
                s_PendingStart.Remove(mb);
            }
            c.OnRemovedInternal();
            c.destroyed = true;
        }

        // ---- scenes ----

        private static void ProcessSceneLoad()
        {
            Scene? target = SceneManager.TakePendingLoad();
            if (target == null) return;
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
            s_PendingDestroy.RemoveAll(p => p.obj.destroyed);
            SceneManager.CompleteLoad(target.Value);
        }
    }

    /// <summary>Instantiate's copy of a GameObject hierarchy: new objects, serialized fields copied, references remapped.</summary>
    internal static class Cloning
    {
        public static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject root = CloneObject(src, map, null);
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc) CopyFields(sc, kv.Value, map);
            return root;
        }

        private static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, Transform parent)
        {
            var tr = (Transform)Activator.CreateInstance(src.transform.GetType(), true);
            var go = new GameObject(src.name, tr, true) { tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = tr;
            if (parent != null) { tr.m_Parent = parent; parent.m_Children.Add(tr); }
            foreach (Component c in src.m_Components.Skip(1))
            {
                if (c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = go;
                go.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.transform.m_Children) CloneObject(child.gameObject, map, tr);
            return go;
        }

        /// <summary>Ends the clone's construction: registers its components and runs Awake/OnEnable where active.</summary>
        public static void Finish(GameObject root)
        {
            GameObject[] all = GameObject.Walk(root, true).ToArray();
            foreach (GameObject g in all) g.m_Constructing = false;
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.Skip(1).ToArray()) c.OnAddedInternal();
            if (root.activeInHierarchy) EngineLoop.HierarchyActiveChanged(root, true);
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
                    if (TryClone(f.GetValue(src), map, 0, out object v)) f.SetValue(dst, v);
                }
            }
        }

        private static bool TryClone(object v, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = v;
            if (v == null || v is string) return true;
            if (v is Object o) { if (map.TryGetValue(o, out Object m)) result = m; return true; }
            Type vt = v.GetType();
            // Structs are returned whole. Fields in them that Unity would not serialize keep their
            // values. Object references inside a struct still point at the original hierarchy,
            // whereas Unity's Instantiate remaps them to the copy.
            if (vt.IsValueType) return true;
            if (depth > 10) return false;
            if (v is Array a)
            {
                var na = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) if (TryClone(a.GetValue(i), map, depth + 1, out object e)) na.SetValue(e, i);
                result = na;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)v) nl.Add(TryClone(item, map, depth + 1, out object e) ? e : null);
                result = nl;
                return true;
            }
            string ns = vt.Namespace ?? "";
            bool own = vt.Assembly != typeof(object).Assembly && !ns.StartsWith("System");
            if (!own || !vt.IsDefined(typeof(SerializableAttribute), false)) return false;
            object copy = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(vt, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            CopyFields(v, copy, map);
            result = copy;
            return true;
        }
    }
}
