namespace TinyIoC
{
    /// <summary>
    /// What TinyIoC does when several implementations of one type are found during registration.
    /// </summary>
    public enum DuplicateImplementationActions
    {
        /// <summary>
        /// Register the supplied type as a singleton
        /// </summary>
        RegisterSingle,
        /// <summary>
        /// Register the supplied type as a multi-instance type
        /// </summary>
        RegisterMultiple,
        /// <summary>
        /// Raise an exception
        /// </summary>
        Fail
    }

    /// <summary>
    /// Whether a failed named resolution falls back to the unnamed registration or throws.
    /// </summary>
    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail,
    }

    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// Attempt to resolve the type
        /// </summary>
        AttemptResolve,
        /// <summary>
        /// Fail resolution by throwing an error
        /// </summary>
        Fail,
        /// <summary>
        /// Attempt to resolve the unregistered type only if it is generic, otherwise throw.
        /// </summary>
        GenericsOnly
    }
}

namespace TinyIoC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The installer's service container. Every registration is a single instance: an instance is
    /// kept as given, a registered type is built once, on first resolution, with constructor
    /// injection. A concrete type that was never registered is built on demand.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();
        private readonly object _sync = new object();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        public void Register<TRegister>(TRegister instance) where TRegister : class
        {
            Set(typeof(TRegister), () => instance);
        }

        public void Register<TRegister, TImplementation>() where TImplementation : class, TRegister
        {
            SetSingleton(typeof(TRegister), typeof(TImplementation));
        }

        public void Register<TRegister>() where TRegister : class
        {
            SetSingleton(typeof(TRegister), typeof(TRegister));
        }

        public TResolve Resolve<TResolve>()
        {
            return (TResolve)Resolve(typeof(TResolve));
        }

        private void SetSingleton(Type registerType, Type implementationType)
        {
            var instance = new Lazy<object>(() => Construct(implementationType));
            Set(registerType, () => instance.Value);
        }

        private void Set(Type registerType, Func<object> factory)
        {
            lock (_sync)
            {
                _registrations[registerType] = factory;
            }
        }

        private object Resolve(Type type)
        {
            Func<object> factory;
            lock (_sync)
            {
                _registrations.TryGetValue(type, out factory);
            }
            if (factory != null)
                return factory();
            if (!CanConstruct(type))
                throw new InvalidOperationException($"Unable to resolve type {type.FullName}.");
            return Construct(type);
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved.
        /// </summary>
        private object Construct(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                if (parameters.All(p => IsRegistered(p.ParameterType) || CanConstruct(p.ParameterType)))
                    return constructor.Invoke(parameters.Select(p => Resolve(p.ParameterType)).ToArray());
            }
            throw new InvalidOperationException($"Unable to resolve type {type.FullName}: no constructor can be satisfied.");
        }

        private bool IsRegistered(Type type)
        {
            lock (_sync)
            {
                return _registrations.ContainsKey(type);
            }
        }

        private static bool CanConstruct(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && type.GetConstructors().Any();
        }
    }
}
