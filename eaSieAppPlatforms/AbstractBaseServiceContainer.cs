/*
 * Registers the platform's shared services in a TinyIoC container for app subclasses, which also
 * supply the assemblies to scan for dependency injection. The constructors only record choices:
 * whether file access is supplied, whether a config file provider is used, and which logging
 * config name applies. RegisterServices turns those choices into registrations. Nearly every
 * registration is a factory over a Lazy, so file access, configuration, app analysis and the
 * service provider are built on first resolve and then reused. The service provider's logger setup
 * replaces the process-wide Serilog logger with one writing to the log path reported by
 * IAppAnalysis.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using selnoVik;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Serilog;
using Siemens.Welrator.eaSie.Core;
using Siemens.Welrator.eaSie.Core.Contracts;
using Siemens.Welrator.eaSie.Core.Enum;

namespace eaSieAppPlatforms
{
    // Platforms specific entries like UI and repositories
    public abstract class AbstractBaseServiceContainer : IServiceContainer

    {
        /// <summary>
        /// Chosen by CreateLoggerFactoryFunc when the predefined logger flag is false;
        /// RESOURCE_FILE_LOGGING_CONFIG is chosen when it is true, and the name is handed to
        /// EasieServiceProvider.
        /// </summary>
        internal const string DEFAULT_LOGGING_CONFIG = "appSettings.json";
        internal const string RESOURCE_FILE_LOGGING_CONFIG = "eaSie.Resources.appSettings.json";

        /// <summary>
        /// Set by a constructor, or by RegisterServices when UseConfigFileProvider is true and it
        /// is still null; once non-null it becomes the file provider of the configuration builder.
        /// </summary>
        protected Lazy<IConfigFileProvider> LazyFileConfigurationProvider;
        protected Lazy<IFileAccess> LazyFileAccess;
        protected Lazy<IAppAnalysis> LazyAppAnalysis;
        protected Lazy<IConfiguration> LazyConfig;

        protected bool UseConfigFileProvider;
        /// <summary>
        /// Only the parameterless and two-bool constructors set this, to true and to the passed
        /// value; the Lazy-taking constructors leave it false, so the default logging config name
        /// is used.
        /// </summary>
        protected bool UsePredefinedLoggerImplementation;

        public abstract IEnumerable<Assembly> GetListDependencyInjectionAssemblies();


        // default without resource file provider -> file read via file system IO functions
        protected AbstractBaseServiceContainer() : this(false, true)
        {
        }

        /// <summary>
        /// A null argument leaves the instance as if nothing was configured: no IFileAccess
        /// registration and no config file provider.
        /// </summary>
        protected AbstractBaseServiceContainer(Lazy<IFileAccess> fileAccess)
        {
            if (fileAccess != null)
            {
                UseConfigFileProvider = true;
                LazyFileAccess = fileAccess;
                // The provider reads fileAccess.Value only when it is first built, so file access
                // and provider are created together and share one IFileAccess.
                LazyFileConfigurationProvider = new Lazy<IConfigFileProvider>(() => new EaSieConfigFileProvider(fileAccess.Value));

            }
        }

        /// <summary>
        /// LazyFileAccess stays null here, so IFileAccess must be registered elsewhere if anything
        /// resolves it.
        /// </summary>
        protected AbstractBaseServiceContainer(Lazy<IConfigFileProvider> configFileProvider)
        {
            if (configFileProvider != null)
            {
                UseConfigFileProvider = true;
                LazyFileConfigurationProvider = configFileProvider;
            }
        }

        protected AbstractBaseServiceContainer(bool doUseConfigFileProvider, bool doUsePredefinedLoggerImplementation)
        {
            UseConfigFileProvider = doUseConfigFileProvider;
            UsePredefinedLoggerImplementation = doUsePredefinedLoggerImplementation;
        }

        /// <summary>
        /// Only a TinyIoCContainer is handled; any other object, or null, just writes an error to
        /// stderr and registers nothing.
        /// </summary>
        public virtual void RegisterServices(object container)
        {
            if (container is TinyIoC.TinyIoCContainer tCont)
            {
                if (LazyFileAccess != null)
                {
                    // Each resolve returns LazyFileAccess.Value, so every consumer gets the same
                    // IFileAccess instance.
                    tCont.Register<IFileAccess>((cont, p) => LazyFileAccess.Value);
                }

                if (UseConfigFileProvider)
                {
                    // The fallback provider resolves IFileAccess from the container only on first
                    // use, so by then IFileAccess must be registered, here or by the app.
                    LazyFileConfigurationProvider ??= new Lazy<IConfigFileProvider>(() => new EaSieConfigFileProvider(tCont.Resolve<IFileAccess>()));
                    tCont.Register<IConfigFileProvider>((cont, p) => LazyFileConfigurationProvider.Value);
                }

                // Provide an additional configure possibility for App-implementation
                IConfigurationBuilder configBuilder = null;

                if (LazyFileConfigurationProvider != null)
                {
                    // Reading Value here builds the provider, and with it any lazy file access,
                    // during registration rather than on first resolve.
                    configBuilder = new ConfigurationBuilder().SetFileProvider(LazyFileConfigurationProvider.Value);
                }

                // With no provider configBuilder stays null, so resolving IConfiguration yields
                // null.
                LazyConfig = new Lazy<IConfiguration>(() => configBuilder?.Build());

                // IFileAccess and IFileProvider are resolved only on first use; the random file
                // name is drawn once because the Lazy caches the instance.
                LazyAppAnalysis = new Lazy<IAppAnalysis>(() =>
                    new DefaultAppAnalysis(
                        tCont.Resolve<IFileAccess>(),
                        tCont.Resolve<IFileProvider>(),
                        System.IO.Path.GetRandomFileName()));

                tCont.Register<IAppAnalysis>((cont, p) => LazyAppAnalysis.Value);

                // Building the service provider forces LazyAppAnalysis.Value, so the log path is
                // taken from app analysis at that moment.
                var eaSieServices = new Lazy<IEasieServiceProvider>(() =>
                {
                    Func<Microsoft.Extensions.Configuration.IConfiguration, Action<ILoggingBuilder>> loggerFactoryCreator =
                        CreateLoggerFactoryFunc(
                            UsePredefinedLoggerImplementation,
                            LazyAppAnalysis.Value,
                            out string resourceFileLoggingConfig);

                    return new EasieServiceProvider(
                        loggerFactoryCreator,
                        resourceFileLoggingConfig,
                        configBuilder, null);
                });

                tCont.Register<IEasieServiceProvider>((cont, p) => eaSieServices.Value);

                // Open-generic mapping: each ILogger<T> resolves to a single LoggingAdapter<T> per
                // closed type T.
                tCont.Register(typeof(ILogger<>), typeof(LoggingAdapter<>)).AsSingleton();

                tCont.Register<IConfiguration>((cont, p) => LazyConfig.Value);

                // Returning here skips the error message below.
                return;
            };

            Console.Error.WriteLine(
                $"Unexpected container type {container?.GetType()}. Cannot register windows platform services.");
        }

        /// <summary>
        /// Fixes the config name and log path now, and returns a function that, when invoked,
        /// ignores its configuration argument, rebuilds the global Serilog logger and yields an
        /// action attaching that logger to an ILoggingBuilder.
        /// </summary>
        private static Func<IConfiguration, Action<ILoggingBuilder>> CreateLoggerFactoryFunc(
            bool useProductiveLoggerConfig,
            IAppAnalysis appAnalysis,
            out string resourceFileLoggingConfig)
        {
            resourceFileLoggingConfig =
                useProductiveLoggerConfig
                ? RESOURCE_FILE_LOGGING_CONFIG
                : DEFAULT_LOGGING_CONFIG;

            string logPath = appAnalysis.LogFilePathBaseName;
            return configuration =>
            {
                // Each invocation replaces the static Log.Logger, so any earlier logger instance
                // stops being the global one.
                CreateLogger(logPath); // Leads to Serilog logging into resource or file system!

                Log.Logger.Information("created serilog logger from configuration appSettings.json");
                return logBuilder =>
                {
                    logBuilder.AddSerilog(Log.Logger);
                };
            };

        }

        private static void CreateLogger(string logPath)
        {
            // Logs Information and above; files roll daily or at 450000 bytes, and at most 7 files
            // are retained.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .Enrich.WithUtcTimestamp()
                .WriteTo.File(logPath,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    formatProvider: SerilogFormatProvider.FormatProvider,
                    fileSizeLimitBytes: 450000, //i.e. 450KB,
                    rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, retainedFileCountLimit: 7)
                .CreateLogger();
        }
    }
}
