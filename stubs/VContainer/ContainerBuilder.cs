// Stand-in for VContainer's container builder: the registration calls a LifetimeScope's Configure makes
// (a type, a factory, an instance, an entry point, a component found in the scene), then Build.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VContainer
{
    public interface IContainerBuilder
    {
        RegistrationBuilder Register<TInterface, TImplementation>(Lifetime lifetime) where TImplementation : TInterface;
        RegistrationBuilder Register<T>(Func<IObjectResolver, T> factory, Lifetime lifetime);
        RegistrationBuilder RegisterInstance<T>(T instance);
        /// <summary>Made when the container is built; ticked each frame when it is an ITickable.</summary>
        RegistrationBuilder RegisterEntryPoint<T>(Lifetime lifetime);
        /// <summary>The first component of the type in the scene (inactive ones too), injected when the container is built.</summary>
        RegistrationBuilder RegisterComponentInHierarchy<T>() where T : Component;
    }

    public sealed class RegistrationBuilder
    {
        internal readonly Registration Registration;
        internal RegistrationBuilder(Registration registration) { Registration = registration; }

        /// <summary>Also answers to <typeparamref name="T"/>.</summary>
        public RegistrationBuilder As<T>()
        {
            if (!Registration.ServiceTypes.Contains(typeof(T))) Registration.ServiceTypes.Add(typeof(T));
            return this;
        }
    }

    public sealed class ContainerBuilder : IContainerBuilder
    {
        private readonly List<Registration> _registrations = new List<Registration>();
        private readonly List<Registration> _hierarchy = new List<Registration>();

        private RegistrationBuilder Add(Registration r)
        {
            _registrations.Add(r);
            return new RegistrationBuilder(r);
        }

        public RegistrationBuilder Register<TInterface, TImplementation>(Lifetime lifetime) where TImplementation : TInterface
        {
            var r = new Registration { ImplementationType = typeof(TImplementation) };
            r.ServiceTypes.Add(typeof(TInterface));
            return Add(r);
        }

        public RegistrationBuilder Register<T>(Func<IObjectResolver, T> factory, Lifetime lifetime)
        {
            var r = new Registration { ImplementationType = typeof(T), Factory = c => factory(c) };
            r.ServiceTypes.Add(typeof(T));
            return Add(r);
        }

        public RegistrationBuilder RegisterInstance<T>(T instance)
        {
            var r = new Registration { ImplementationType = typeof(T), Instance = instance, HasInstance = true };
            r.ServiceTypes.Add(typeof(T));
            return Add(r);
        }

        public RegistrationBuilder RegisterEntryPoint<T>(Lifetime lifetime)
        {
            var r = new Registration { ImplementationType = typeof(T), IsEntryPoint = true };
            r.ServiceTypes.Add(typeof(T));
            return Add(r);
        }

        public RegistrationBuilder RegisterComponentInHierarchy<T>() where T : Component
        {
            var r = new Registration { ImplementationType = typeof(T) };
            r.ServiceTypes.Add(typeof(T));
            _hierarchy.Add(r);
            return Add(r);
        }

        /// <summary>
        /// Finds the hierarchy components, makes the container, injects those components, then makes the entry
        /// points. A component that is not in the scene or a dependency that is not registered fails the build.
        /// </summary>
        public Container Build()
        {
            foreach (Registration r in _hierarchy)
            {
                Type type = r.ImplementationType;
                Component found = (Component)UnityEngine.Object.FindAnyObjectByType(type, FindObjectsInactive.Include);
                if (found == null)
                    throw new VContainerException(type, $"Component {type.Name} is not in this scene's hierarchy");
                r.Instance = found;
                r.HasInstance = true;
            }
            var container = new Container(_registrations);
            foreach (Registration r in _hierarchy)
                container.Inject(r.Instance);
            foreach (Registration r in _registrations)
                if (r.IsEntryPoint) container.Get(r);
            return container;
        }
    }
}
