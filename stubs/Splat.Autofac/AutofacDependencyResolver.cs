// Stand-in for the Splat.Autofac package (not served): a Splat dependency resolver over Autofac.
// Until the container is built it registers into the ContainerBuilder (and answers from what was registered so far,
// as Splat's and ReactiveUI's start-up read their own registrations); once SetLifetimeScope is called it resolves
// from that lifetime scope (ReactiveUI's InitializeReactiveUI registers into it, ViewLocator resolves from it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Builder;
using Autofac.Core;

namespace Splat.Autofac
{
    /// <summary>
    /// Резолвер Splat поверх Autofac
    /// </summary>
    public class AutofacDependencyResolver : IDependencyResolver
    {
        private readonly ContainerBuilder _builder;
        private readonly Dictionary<(Type, string), List<Func<object>>> _registrations = new();
        private ILifetimeScope _lifetimeScope;

        public AutofacDependencyResolver(ContainerBuilder builder)
        {
            _builder = builder;
        }

        /// <summary>
        /// Область, из которой берутся сервисы после сборки контейнера
        /// </summary>
        public void SetLifetimeScope(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        public object GetService(Type serviceType, string contract = null)
        {
            if (_lifetimeScope != null)
                return _lifetimeScope.ResolveOptionalService(GetAutofacService(serviceType, contract));

            return _registrations.TryGetValue((serviceType, contract), out var factories) ? factories.Last()() : null;
        }

        public IEnumerable<object> GetServices(Type serviceType, string contract = null)
        {
            if (_lifetimeScope != null)
                return ((IEnumerable)_lifetimeScope.ResolveService(GetAutofacService(typeof(IEnumerable<>).MakeGenericType(serviceType), contract))).Cast<object>();

            return _registrations.TryGetValue((serviceType, contract), out var factories) ? factories.Select(factory => factory()).ToArray() : Array.Empty<object>();
        }

        public bool HasRegistration(Type serviceType, string contract = null)
            => _lifetimeScope?.ComponentRegistry.IsRegistered(GetAutofacService(serviceType, contract)) ?? _registrations.ContainsKey((serviceType, contract));

        public void Register(Func<object> factory, Type serviceType, string contract = null)
        {
            // Собранный контейнер Autofac не дополнить: регистрации после сборки не принимаются
            if (_lifetimeScope != null)
                return;

            if (!_registrations.TryGetValue((serviceType, contract), out var factories))
                _registrations[(serviceType, contract)] = factories = new List<Func<object>>();
            factories.Add(factory);

            var registration = RegistrationBuilder.ForDelegate(serviceType, (_, _) => factory());
            if (contract == null)
                registration.As(serviceType);
            else
                registration.Named(contract, serviceType);

            _builder.RegisterComponent(RegistrationBuilder.CreateRegistration(registration));
        }

        public void UnregisterCurrent(Type serviceType, string contract = null) => throw new NotSupportedException();

        public void UnregisterAll(Type serviceType, string contract = null) => throw new NotSupportedException();

        public IDisposable ServiceRegistrationCallback(Type serviceType, string contract, Action<IDisposable> callback) => throw new NotSupportedException();

        public void Dispose()
        {
        }

        private static Service GetAutofacService(Type serviceType, string contract)
            => contract == null ? new TypedService(serviceType) : new KeyedService(contract, serviceType);
    }

    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Делает резолвер поверх этого ContainerBuilder текущим локатором Splat (со службами самого Splat)
        /// </summary>
        public static AutofacDependencyResolver UseAutofacDependencyResolver(this ContainerBuilder builder)
        {
            var resolver = new AutofacDependencyResolver(builder);
            resolver.InitializeSplat();
            Locator.SetLocator(resolver);
            return resolver;
        }
    }
}
