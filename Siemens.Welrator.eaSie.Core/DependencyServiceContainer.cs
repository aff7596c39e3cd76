/*
 * Adapts a LightInject container to the IDependencyServiceContainer contract. Typed, instance and
 * factory registrations go straight into the container, with lifetimes converted from the LifeTime
 * enum by GetMappedLifeTime. CreateServiceProvider later merges a Microsoft service collection
 * into the same container and keeps the single resulting IServiceProvider. The configuration and
 * service collection are only stored for callers, and disposing the object disposes the container.
 */
namespace Siemens.Welrator.eaSie.Core
{
    using System;
    using System.Reflection;

    using Contracts;

    using Enum;

    using LightInject;
    using LightInject.Microsoft.DependencyInjection;

    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;

    public class DependencyServiceContainer : IDependencyServiceContainer
    {
        private readonly ServiceContainer container;

        public ServiceContainer Container => container;

        public IServiceProvider ServiceProvider { get; private set; }

        public IServiceCollection ServiceCollection { get; private set; }

        public IConfiguration Configuration { get; set; }

        public DependencyServiceContainer(IServiceCollection srvCollection, IConfiguration configuration)
        {
            ServiceCollection = srvCollection;
            Configuration = configuration;

            // Create dependency service container using LightInject container.
            var opt = ContainerOptionsExtensions.WithMicrosoftSettings(ContainerOptions.Default);
            // The Microsoft settings configure LightInject for use with
            // Microsoft.Extensions.DependencyInjection, which CreateServiceProvider relies on when
            // it consumes the service collection.
            container = new ServiceContainer(opt);
        }

        public void Register<TService, TImplementation>(LifeTime lifeTime)
            where TImplementation : TService
        {
            container.Register<TService, TImplementation>(lifeTime.GetMappedLifeTime());
        }

        public void RegisterSingleton<TService, TImplementation>()
            where TImplementation : TService
        {
            container.RegisterSingleton<TService, TImplementation>();
        }

        public void Register<TService>(TService implementation)
        {
            // Registers the given object itself, so every resolution of TService returns that same
            // instance.
            container.RegisterInstance(typeof(TService), implementation);
        }

        public void Register(Type serviceType, Type implementingType, LifeTime lifeTime)
        {
            container.Register(serviceType, implementingType, lifeTime.GetMappedLifeTime());
        }

        public void RegisterWithFactory<TFactory, TParameterType, TService>(Type implementingType)
        {
            // You have to be really carfull of overriding the registration here.
            // we reject every implementingType that are not being resolved by a constructor with the following signature:
            // (TFactory, TParameterType).
            // In all other cases where you call RegisterWithFactory and provide same type will fail to resolve.
            if (implementingType != null)
            {
                // GetConstructor with a type array finds only a public constructor whose
                // parameters match exactly and in that order; a null implementingType registers
                // nothing at all.
                var ctor = implementingType.GetConstructor(new[] { typeof(TFactory), typeof(TParameterType) });

                if (ctor == null)
                {
                    throw new InvalidOperationException($"cannot find parameter with two arguments  {typeof(TFactory)}, {typeof(TParameterType)}");
                }

                // The factory ignores the container's service factory and passes the two values
                // supplied at resolution time straight to the constructor. Other dependencies are
                // therefore not injected, and the constructed object must be castable to TService.
                container.Register<TFactory, TParameterType, TService>((factory, targetTypeFactory, param) =>

                    (TService)ctor.Invoke(new object[] { targetTypeFactory, param }));
            }
        }

        public void RegisterConstructorDependency<TService, TImplementation, TParameter>(TParameter parameter)
        {
            // Example: with TParameter as string, TImplementation needs a public constructor
            // taking exactly one string, otherwise registration throws here.
            var ctor = typeof(TImplementation).GetConstructor(new[] { typeof(TParameter) });

            if (ctor == null)
            {
                throw new InvalidOperationException($"cannot find {nameof(parameter)} with one arguments  {typeof(TParameter)}");
            }

            // Each time LightInject needs a TService constructor argument, a new TImplementation
            // is built from the captured parameter; the cast throws at resolution if
            // TImplementation is not a TService.
            container.RegisterConstructorDependency<TService>((factory, parameterInfo) => (TService)ctor.Invoke(new object[] { parameter }));
        }

        public void RegisterConstructorDependency<TDependency>(Func<IServiceFactory, ParameterInfo, object[], TDependency> factory)
        {
            container.RegisterConstructorDependency<TDependency>(factory);
        }

        internal void CreateServiceProvider(IServiceCollection serviceCollection)
        {
            // Runs at most once; later calls keep the first provider and ignore their argument.
            if (this.ServiceProvider == null)
            {
                // If we do not have a serviceCollection then use the one from DependencyResolver
                ServiceCollection = ServiceCollection ?? serviceCollection;
                ServiceProvider = container.CreateServiceProvider(serviceCollection);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            container?.Dispose();
        }
    }
}
