/*
 * Holds one process-wide EasieServiceProvider behind static members, so any code can reach the
 * dependency container and the service provider. The first Init call, under a lock, creates it
 * from an optional logging setup function, a JSON config path, an optional configuration builder
 * and an optional service collection. Every overload just fills defaults into that one call. Later
 * Init calls do nothing until Reset clears the state and allows a new provider to be created.
 * Resolve reads services from the provider, which is built lazily on first use.
 */
namespace Siemens.Welrator.eaSie.Core
{
    using System;

    using Contracts;

    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;

    public static class DependencyResolver
    {
        private static readonly object LockObject = new object();
        /// <summary>
        /// Read and written only under LockObject; it stops a second Init from replacing a provider
        /// that other code already uses.
        /// </summary>
        private static bool staticInitialized = false;
        private static IEasieServiceProvider easieServiceProvider;

        /// <summary>
        /// Before the first Init easieServiceProvider is null, so reading this or ServiceProvider
        /// throws a NullReferenceException; only Resolve checks for that case.
        /// </summary>
        public static IDependencyServiceContainer ServiceContainer => easieServiceProvider.ServiceContainer;

        public static IServiceProvider ServiceProvider => easieServiceProvider.ServiceProvider;

        public static void Init(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder,
            string jsonConfigPath,
            IConfigurationBuilder configBuilder,
            IServiceCollection services)
        {
            // Avoid multi threading issues for single resolver
            lock (LockObject)
            {
                // The arguments of any later call are ignored, so the first caller decides
                // logging, the configuration file and the service collection.
                if (!staticInitialized)
                {
                    easieServiceProvider = new EasieServiceProvider(loggerBuilder, jsonConfigPath, configBuilder, services);
                    staticInitialized = true;
                }
            }
        }

        #region overloads

        /// <summary>
        /// Passes no logging function, so EasieServiceProvider registers no logging services.
        /// </summary>
        public static void Init(string jsonConfigPath, IConfigurationBuilder configBuilder, IServiceCollection services)
        {
            Init(null, jsonConfigPath, configBuilder, services);
        }

        /// <summary>
        /// Overloads without a path use appSettings.json; passing a null or empty path instead
        /// skips the JSON file altogether.
        /// </summary>
        public static void Init(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder,
            IConfigurationBuilder configBuilder,
            IServiceCollection services)
        {
            Init(loggerBuilder, "appSettings.json", configBuilder, services);
        }

        public static void Init(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder, string jsonConfigPath,
            IServiceCollection services)
        {
            Init(loggerBuilder, jsonConfigPath, null, services);
        }

        public static void Init(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder, string jsonConfigPath,
            IConfigurationBuilder configBuilder)
        {
            Init(loggerBuilder, jsonConfigPath, configBuilder, null);
        }

        public static void Init(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder, string jsonConfigPath)
        {
            Init(loggerBuilder, jsonConfigPath, null, null);
        }

        public static void Init(string jsonConfigPath, IConfigurationBuilder configBuilder)
        {
            Init(null, jsonConfigPath, configBuilder, null);
        }

        public static void Init(IConfigurationBuilder configBuilder, IServiceCollection services)
        {
            Init(null, "appSettings.json", configBuilder, services);
        }

        public static void Init(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder,
            IConfigurationBuilder configBuilder)
        {
            Init(loggerBuilder, "appSettings.json", configBuilder, null);
        }

        public static void Init(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder,
            IServiceCollection services)
        {
            Init(loggerBuilder, "appSettings.json", null, services);
        }

        public static void Init(string jsonConfigPath, IServiceCollection services)
        {
            Init(null, jsonConfigPath, null, services);
        }

        public static void Init(Func<IConfiguration, Action<ILoggingBuilder>> loggerBuilder)
        {
            Init(loggerBuilder, "appSettings.json", null, null);
        }

        public static void Init(string jsonConfigPath)
        {
            Init(null, jsonConfigPath, null, null);
        }

        public static void Init(IConfigurationBuilder configBuilder)
        {
            Init(null, "appSettings.json", configBuilder, null);
        }

        public static void Init(IServiceCollection services)
        {
            Init(null, "appSettings.json", null, services);
        }

        public static void Init()
        {
            Init(null, "appSettings.json", null, null);
        }
        #endregion

        public static void Reset()
        {
            lock (LockObject)
            {
                if (staticInitialized)
                {
                    // Clear only drops registrations and rebuilds the container if the provider
                    // had already been built. The old instance stays in easieServiceProvider until
                    // the next Init replaces it, so calls made between Reset and Init still reach
                    // it.
                    easieServiceProvider?.Clear();
                    staticInitialized = false;
                }
            }
        }

        /// <summary>
        /// Force builing a IServiceProvider based on registered services.
        /// After calling this methods no more dependencies can be addded to the IDependencyContainer.
        /// </summary>
        public static void CreateServiceProvider()
        {
            // Forces the lazy build inside EasieServiceProvider; it throws a
            // NullReferenceException if Init has not run yet.
            easieServiceProvider.CreateServiceProvider();
        }

        public static T Resolve<T>() where T : class
        {
            if (easieServiceProvider == null)
            {
                return null;
            }

            // The provider itself is returned rather than asking it for IServiceProvider; reading
            // the property also triggers the lazy build.
            if (typeof(T) == typeof(IServiceProvider))
            {
                return (T)easieServiceProvider.ServiceProvider;
            }

            // In this case we assume that we always resolve a service from service provider.
            return easieServiceProvider.ServiceProvider?.GetService(typeof(T)) as T;
        }
    }
}
