// Stand-in for VContainer's resolver (IObjectResolver and the container behind it): singletons made on
// first resolve from a type (constructor injection) or a factory, [Inject] methods, fields and properties
// filled on instances and on every component of a GameObject hierarchy, IDisposable singletons disposed
// with the container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace VContainer
{
    /// <summary>
    /// Only Singleton exists here, whereas VContainer also offers Transient and Scoped lifetimes.
    /// </summary>
    public enum Lifetime
    {
        Singleton
    }

    public sealed class VContainerException : Exception
    {
        public VContainerException(Type type, string message) : base(message) { InvalidType = type; }
        public Type InvalidType { get; }
    }

    public interface IObjectResolver : IDisposable
    {
        T Resolve<T>();
        object Resolve(Type type);
        /// <summary>Calls the [Inject] members of an object that was not made by the container.</summary>
        void Inject(object instance);
        /// <summary>Injects every component of the GameObject and its children (inactive ones too).</summary>
        void InjectGameObject(GameObject gameObject);
    }

    /// <summary>One registration: the types it answers to, how its single instance is made.</summary>
    internal sealed class Registration
    {
        internal readonly List<Type> ServiceTypes = new List<Type>();
        internal Type ImplementationType;
        internal Func<IObjectResolver, object> Factory;
        internal object Instance;
        internal bool HasInstance;
        internal bool IsEntryPoint;
    }

    public sealed class Container : IObjectResolver
    {
        private readonly Dictionary<Type, Registration> _byType = new Dictionary<Type, Registration>();
        private readonly List<Registration> _registrations;
        private readonly List<object> _owned = new List<object>();
        private readonly HashSet<Registration> _resolving = new HashSet<Registration>();
        private bool _disposed;

        internal Container(List<Registration> registrations)
        {
            _registrations = registrations;
            foreach (Registration r in registrations)
                foreach (Type t in r.ServiceTypes)
                    _byType[t] = r; // a later registration of the same type wins
        }

        internal IEnumerable<Registration> Registrations => _registrations;

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            // This looks up the exact registered type only, whereas VContainer can also resolve
            // collections such as IEnumerable<T> holding every registration of T.
            if (!_byType.TryGetValue(type, out Registration r))
                throw new VContainerException(type, $"No such registration of type: {type.FullName}");
            return Get(r);
        }

        internal object Get(Registration r)
        {
            if (r.HasInstance) return r.Instance;
            if (!_resolving.Add(r))
                throw new VContainerException(r.ImplementationType, $"Circular dependency detected: {r.ImplementationType?.FullName}");
            try
            {
                object made = r.Factory != null ? r.Factory(this) : Construct(r.ImplementationType);
                r.Instance = made;
                r.HasInstance = true;
                if (made is IDisposable && !(made is UnityEngine.Object)) _owned.Add(made);
                return made;
            }
            finally { _resolving.Remove(r); }
        }

        private object Construct(Type type)
        {
            ConstructorInfo[] ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ConstructorInfo ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                ?? ctors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null)
                throw new VContainerException(type, $"Type does not have a public constructor: {type.FullName}");
            object instance = ctor.Invoke(ResolveParameters(ctor, type));
            Inject(instance);
            return instance;
        }

        private object[] ResolveParameters(MethodBase method, Type owner)
        {
            ParameterInfo[] ps = method.GetParameters();
            var args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                try { args[i] = Resolve(ps[i].ParameterType); }
                catch (VContainerException e) when (e.InvalidType == ps[i].ParameterType)
                {
                    throw new VContainerException(ps[i].ParameterType,
                        $"Failed to resolve {owner.FullName} : No such registration of type: {ps[i].ParameterType.FullName}");
                }
            }
            return args;
        }

        public void Inject(object instance)
        {
            if (instance == null) return;
            for (Type t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (FieldInfo f in t.GetFields(flags))
                    if (f.IsDefined(typeof(InjectAttribute), false)) f.SetValue(instance, Resolve(f.FieldType));
                foreach (PropertyInfo p in t.GetProperties(flags))
                    if (p.IsDefined(typeof(InjectAttribute), false) && p.CanWrite) p.SetValue(instance, Resolve(p.PropertyType));
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (!m.IsDefined(typeof(InjectAttribute), false)) continue;
                    try { m.Invoke(instance, ResolveParameters(m, instance.GetType())); }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }

        public void InjectGameObject(GameObject gameObject)
        {
            if (gameObject == null) return;
            foreach (MonoBehaviour mb in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
                Inject(mb);
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            for (int i = _owned.Count - 1; i >= 0; i--)
            {
                try { ((IDisposable)_owned[i]).Dispose(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            _owned.Clear();
        }
    }
}
