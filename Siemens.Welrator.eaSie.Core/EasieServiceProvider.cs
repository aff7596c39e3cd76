/*
 * Builds the configuration and the dependency container that DependencyResolver exposes. The
 * constructor first settles the configuration builder and service collection, then adds the JSON
 * file and optional logging. It builds the configuration once more as the active one, and then
 * creates a LightInject-backed container with a lazy service provider. On first access the
 * provider registers the configuration and service collection as instances, then merges the
 * collection into the container. Once the provider has been built, Clear discards all
 * registrations and starts a fresh container with the same configuration.
 */
namespace Siemens.Welrator.eaSie.Core
{
    using System;

    using Contracts;

    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;

    public class EasieServiceProvider : IEasieServiceProvider
    {
        private DependencyServiceContainer dependencyServiceContainer;
        private readonly IConfiguration activeConfiguration;

        private IServiceCollection serviceCollection;
        private Lazy<IServiceProvider> lazySrvProvider;
        private IConfigurationBuilder configBuilder;

        public EasieServiceProvider(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder,
            string jsonConfigPath,
            IConfigurationBuilder configBuilder,
            IServiceCollection services)
        {
            // Must run first: it sets the configBuilder and serviceCollection fields that the
            // logging setup and container creation use.
            var confBuilder = PrepareConfigBuilder(jsonConfigPath, configBuilder, services);
            // The logging setup function receives a configuration built from the builder at this
            // point, separate from activeConfiguration, which is built next.
            AddLoggingService(loggerBuilder, confBuilder);

            activeConfiguration = new ConfigurationFactory(confBuilder).RetrieveConfiguration();
            //setup dependency container
            CreateServiceContainerInternal(activeConfiguration);
        }

        private void CreateServiceContainerInternal(IConfiguration config)
        {
            // Create dependency service container using LightInject container.
            SetDependencyServiceContainer(config, serviceCollection);

            // Deferred so that registrations added through ServiceContainer after construction are
            // still included when the provider is finally built.
            lazySrvProvider = new Lazy<IServiceProvider>(() =>
           {
               if (dependencyServiceContainer != null)
               {
                   // The configuration passed in is registered, so after Clear the rebuilt
                   // provider still serves activeConfiguration.
                   dependencyServiceContainer.Container.RegisterInstance(typeof(IConfiguration), config);
                   dependencyServiceContainer.Container.RegisterInstance(typeof(IServiceCollection), serviceCollection);

                   // Built service provider based on service collection if not already built.
                   if (dependencyServiceContainer.ServiceProvider == null)
                   {
                       dependencyServiceContainer.CreateServiceProvider(serviceCollection);
                   }

                   return dependencyServiceContainer.ServiceProvider;
               }

               return null;
           });
        }

        public IDependencyServiceContainer ServiceContainer => dependencyServiceContainer;

        public virtual IServiceProvider ServiceProvider => lazySrvProvider.Value;

        public virtual IConfigurationBuilder ConfigurationBuilder => configBuilder;

        public void CreateServiceProvider()
        {
            // Only forces the lazy build; a second call gets the cached provider without
            // rebuilding.
            _ = lazySrvProvider.Value;
        }

        public void Clear()
        {
            // If the provider was never built, nothing is cleared and earlier registrations stay
            // in place.
            if (lazySrvProvider.IsValueCreated)
            {
                // Clearing the collection also removes any logging services added by
                // AddLoggingService, so they are absent after the rebuild.
                serviceCollection.Clear();
                dependencyServiceContainer.Dispose();
                CreateServiceContainerInternal(activeConfiguration);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // dispose managed resources
                this.ServiceContainer?.Dispose();
            }
        }

        private IConfigurationBuilder PrepareConfigBuilder(string jsonConfigPath,
            IConfigurationBuilder customConfigBuilder, IServiceCollection services)
        {
            configBuilder = customConfigBuilder;
            if (configBuilder == null)
            {
                configBuilder = new ConfigurationBuilder();
            }

            if (services == null)
            {
                services = new ServiceCollection();
            }

            serviceCollection = services;

            // Only add config file if path is specified there.
            if (!string.IsNullOrEmpty(jsonConfigPath))
            {
                // AddJsonFile with only a path treats the file as required, so building the
                // configuration throws if it is missing; pass a null or empty path to run without
                // a file.
                configBuilder.AddJsonFile(jsonConfigPath);
            }

            return configBuilder;
        }

        private void AddLoggingService(Func<IConfiguration, Action<ILoggingBuilder>> loggingBuilderPrepareFunc,
            IConfigurationBuilder customConfigBuilder)
        {
            // Enable logging services only if something is provided.
            if (loggingBuilderPrepareFunc != null)
            {
                serviceCollection.AddLogging(loggingBuilderPrepareFunc(customConfigBuilder.Build()));
            }
        }

        private void SetDependencyServiceContainer(IConfiguration config, IServiceCollection serviceCollection)
        {
            // Create dependency service container using LightInject container.
            dependencyServiceContainer = new DependencyServiceContainer(serviceCollection, config);
        }
    }
}
