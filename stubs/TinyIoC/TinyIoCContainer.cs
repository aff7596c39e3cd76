// Stand-in for the NuGet package TinyIoC (TinyIoCContainer), which NuGet does not serve here.
// Only what eaSie calls: Current, AutoRegister, the Register overloads with AsSingleton, Resolve and CanResolve.
// Types are resolved from their registration, or built through their greediest constructor whose
// parameters can all be resolved.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        private readonly ConcurrentDictionary<Type, Registration> registrations = new ConcurrentDictionary<Type, Registration>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        /// <summary>
        /// Maps each interface and abstract type of the assemblies to the first concrete implementation found
        /// there (one instance), and each concrete type to itself.
        /// </summary>
        public void AutoRegister(IEnumerable<Assembly> assemblies)
        {
            var types = assemblies.Where(assembly => assembly != null).Distinct().SelectMany(GetLoadableTypes)
                .Where(type => !type.IsDefined(typeof(CompilerGeneratedAttribute), false)).ToList();
            var concreteTypes = types.Where(IsConstructable).ToList();

            foreach (var concreteType in concreteTypes)
            {
                registrations[concreteType] = new Registration(concreteType, null);
            }

            var singletons = new Dictionary<Type, Registration>();
            foreach (var abstractType in types.Where(type => (type.IsInterface || type.IsAbstract) && !type.IsGenericTypeDefinition))
            {
                var implementation = concreteTypes.FirstOrDefault(abstractType.IsAssignableFrom);
                if (implementation == null)
                {
                    continue;
                }

                if (!singletons.TryGetValue(implementation, out var registration))
                {
                    registration = new Registration(implementation, null) { IsSingleton = true };
                    singletons[implementation] = registration;
                }

                registrations[abstractType] = registration;
            }
        }

        public RegisterOptions Register<TRegister>(Func<TinyIoCContainer, NamedParameterOverloads, TRegister> factory)
        {
            var registration = new Registration(typeof(TRegister), (container, overloads) => factory(container, overloads));
            registrations[typeof(TRegister)] = registration;
            return new RegisterOptions(registration);
        }

        public RegisterOptions Register<TRegister, TImplementation>()
            where TImplementation : TRegister
        {
            return Register(typeof(TRegister), typeof(TImplementation));
        }

        /// <summary>
        /// Registers an implementation type; an open generic type (ILogger&lt;&gt;) maps each of its closed types.
        /// </summary>
        public RegisterOptions Register(Type registerType, Type registerImplementation)
        {
            var registration = new Registration(registerImplementation, null);
            registrations[registerType] = registration;
            return new RegisterOptions(registration);
        }

        public TResolve Resolve<TResolve>()
        {
            return (TResolve)Resolve(typeof(TResolve));
        }

        public object Resolve(Type resolveType)
        {
            if (TryGetRegistration(resolveType, out var registration))
            {
                return registration.GetInstance(this, resolveType);
            }

            if (IsConstructable(resolveType))
            {
                return Construct(resolveType);
            }

            // Failure to resolve throws InvalidOperationException in this stub, whereas TinyIoC
            // throws its own TinyIoCResolutionException.
            throw new InvalidOperationException($"Unable to resolve type {resolveType}");
        }

        public bool CanResolve(Type resolveType, ResolveOptions options)
        {
            return TryGetRegistration(resolveType, out _);
        }

        internal object Construct(Type implementationType)
        {
            var constructor = implementationType.GetConstructors()
                .OrderByDescending(candidate => candidate.GetParameters().Length)
                .FirstOrDefault(candidate => candidate.GetParameters().All(parameter => CanResolveParameter(parameter.ParameterType, new HashSet<Type> { implementationType })));

            if (constructor == null)
            {
                throw new InvalidOperationException($"Unable to resolve type {implementationType}: no constructor can be satisfied");
            }

            return constructor.Invoke(constructor.GetParameters().Select(parameter => Resolve(parameter.ParameterType)).ToArray());
        }

        private bool TryGetRegistration(Type resolveType, out Registration registration)
        {
            return registrations.TryGetValue(resolveType, out registration)
                || (resolveType.IsConstructedGenericType && registrations.TryGetValue(resolveType.GetGenericTypeDefinition(), out registration));
        }

        private bool CanResolveParameter(Type parameterType, HashSet<Type> visited)
        {
            return TryGetRegistration(parameterType, out _) || CanConstruct(parameterType, visited);
        }

        private bool CanConstruct(Type type, HashSet<Type> visited)
        {
            if (!IsConstructable(type) || type == typeof(string) || !visited.Add(type))
            {
                return false;
            }

            return type.GetConstructors().Any(constructor => constructor.GetParameters()
                .All(parameter => CanResolveParameter(parameter.ParameterType, new HashSet<Type>(visited))));
        }

        private static bool IsConstructable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null);
            }
        }

        public sealed class RegisterOptions
        {
            private readonly Registration registration;

            internal RegisterOptions(Registration registration)
            {
                this.registration = registration;
            }

            /// <summary>
            /// On a registration made from a factory delegate, this stub caches the factory's first
            /// result as a singleton, whereas TinyIoC refuses to make a delegate factory
            /// registration a singleton and throws.
            /// </summary>
            public RegisterOptions AsSingleton()
            {
                registration.IsSingleton = true;
                return this;
            }
        }

        internal sealed class Registration
        {
            private readonly Type implementationType;
            private readonly Func<TinyIoCContainer, NamedParameterOverloads, object> factory;
            private readonly ConcurrentDictionary<Type, Lazy<object>> instances = new ConcurrentDictionary<Type, Lazy<object>>();

            public Registration(Type implementationType, Func<TinyIoCContainer, NamedParameterOverloads, object> factory)
            {
                this.implementationType = implementationType;
                this.factory = factory;
            }

            public bool IsSingleton { get; set; }

            public object GetInstance(TinyIoCContainer container, Type resolveType)
            {
                var closedType = implementationType.IsGenericTypeDefinition
                    ? implementationType.MakeGenericType(resolveType.GetGenericArguments())
                    : implementationType;

                if (!IsSingleton)
                {
                    return Create(container, closedType);
                }

                return instances.GetOrAdd(closedType, type => new Lazy<object>(() => Create(container, type))).Value;
            }

            private object Create(TinyIoCContainer container, Type closedType)
            {
                return factory != null ? factory(container, new NamedParameterOverloads()) : container.Construct(closedType);
            }
        }
    }

    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
    }

    /// <summary>
    /// The one option eaSie asks for: only registered types resolve (CanResolve).
    /// </summary>
    public sealed class ResolveOptions
    {
        private ResolveOptions()
        {
        }

        public static ResolveOptions FailUnregisteredAndNameNotFound { get; } = new ResolveOptions();
    }
}
