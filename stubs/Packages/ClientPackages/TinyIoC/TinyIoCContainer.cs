// Stand-in for TinyIoC's container (a source package; DravaVo/src/TinyIoC keeps only its option enums): registrations,
// singletons, and unregistered concrete types built through the constructor whose parameters it can resolve.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, RegisterOptions> _registrations = new Dictionary<Type, RegisterOptions>();

        /// <summary>A concrete type: a new instance on each resolve.</summary>
        public RegisterOptions Register<RegisterType>() where RegisterType : class
        {
            return Register(typeof(RegisterType), typeof(RegisterType));
        }

        /// <summary>An interface or abstract type: one instance (as TinyIoC does), unless told otherwise.</summary>
        public RegisterOptions Register<RegisterType, RegisterImplementation>() where RegisterType : class where RegisterImplementation : class, RegisterType
        {
            return Register(typeof(RegisterType), typeof(RegisterImplementation));
        }

        public RegisterType Resolve<RegisterType>() where RegisterType : class
        {
            return (RegisterType)Resolve(typeof(RegisterType));
        }

        public object Resolve(Type resolveType)
        {
            RegisterOptions registration;
            lock (_lock)
                _registrations.TryGetValue(resolveType, out registration);
            if (registration == null)
                return Construct(resolveType);
            lock (registration)
            {
                if (!registration.Singleton)
                    return Construct(registration.Implementation);
                return registration.Instance ?? (registration.Instance = Construct(registration.Implementation));
            }
        }

        private RegisterOptions Register(Type registerType, Type implementation)
        {
            var options = new RegisterOptions(implementation, registerType.IsInterface || registerType.IsAbstract);
            lock (_lock)
                _registrations[registerType] = options;
            return options;
        }

        private bool CanResolve(Type type)
        {
            lock (_lock)
            {
                if (_registrations.ContainsKey(type))
                    return true;
            }
            return type.IsClass && !type.IsAbstract && type != typeof(string);
        }

        private object Construct(Type type)
        {
            // Failures throw InvalidOperationException here, whereas TinyIoC throws its own
            // TinyIoCResolutionException, so a handler for that type catches nothing from this
            // stub.
            if (type.IsInterface || type.IsAbstract)
                throw new InvalidOperationException($"Unable to resolve type: {type.FullName}");
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType)))
                    return constructor.Invoke(parameters.Select(p => Resolve(p.ParameterType)).ToArray());
            }
            throw new InvalidOperationException($"Unable to resolve type: {type.FullName}");
        }

        public sealed class RegisterOptions
        {
            internal RegisterOptions(Type implementation, bool singleton)
            {
                Implementation = implementation;
                Singleton = singleton;
            }

            internal Type Implementation { get; }

            internal bool Singleton { get; private set; }

            internal object Instance { get; set; }

            public RegisterOptions AsSingleton()
            {
                Singleton = true;
                return this;
            }
        }
    }
}
