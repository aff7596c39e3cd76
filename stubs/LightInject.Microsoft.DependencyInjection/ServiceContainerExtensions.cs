// Stand-in for the NuGet package LightInject.Microsoft.DependencyInjection, which NuGet does not serve here.
// Only what eaSie calls: the container options and CreateServiceProvider. The registrations of an
// IServiceCollection go into the LightInject container, and the service provider resolves through it.
namespace LightInject.Microsoft.DependencyInjection
{
    using System;
    using System.Linq;

    using global::Microsoft.Extensions.DependencyInjection;

    public static class ContainerOptionsExtensions
    {
        public static ContainerOptions WithMicrosoftSettings(this ContainerOptions options)
        {
            // Microsoft's container neither injects properties nor resolves variant types.
            options.EnablePropertyInjection = false;
            options.EnableVariance = false;
            // Of several registrations of one service, the last one is resolved.
            options.DefaultServiceSelector = names => names.OrderBy(name => name, StringComparer.Ordinal).Last();
            return options;
        }
    }

    public static class ServiceContainerExtensions
    {
        public static IServiceProvider CreateServiceProvider(this ServiceContainer container, IServiceCollection services)
        {
            var provider = new LightInjectServiceProvider(container);
            container.RegisterInstance<IServiceProvider>(provider);

            var index = 0;
            foreach (var descriptor in services ?? new ServiceCollection())
            {
                // Names keep every registration, so that IEnumerable<T> gets them all; they sort in order.
                var name = $"ms{index++:D6}";
                var lifetime = descriptor.Lifetime == ServiceLifetime.Transient ? null
                    : descriptor.Lifetime == ServiceLifetime.Singleton ? (ILifetime)new PerContainerLifetime() : new PerScopeLifetime();

                if (descriptor.ImplementationInstance != null)
                {
                    container.RegisterInstance(descriptor.ServiceType, descriptor.ImplementationInstance, name);
                }
                else if (descriptor.ImplementationFactory != null)
                {
                    var factory = descriptor.ImplementationFactory;
                    container.Register(new ServiceRegistration
                    {
                        ServiceType = descriptor.ServiceType,
                        ServiceName = name,
                        FactoryExpression = (Func<IServiceFactory, object>)(f => factory(provider)),
                        Lifetime = lifetime,
                    });
                }
                else
                {
                    container.Register(descriptor.ServiceType, descriptor.ImplementationType, name, lifetime ?? new PerRequestLifeTime());
                }
            }

            return provider;
        }

        private sealed class LightInjectServiceProvider : IServiceProvider
        {
            private readonly ServiceContainer container;

            public LightInjectServiceProvider(ServiceContainer container) => this.container = container;

            public object GetService(Type serviceType) => container.TryGetInstance(serviceType);
        }
    }
}
