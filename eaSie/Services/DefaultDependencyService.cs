/*
 * Builds the application's dependency container and routes Xamarin.Forms dependency lookups
 * through it. The constructor gathers assemblies and registers a factory for each service inside a
 * callback on AppContainer. It then joins a platform container when one exists and installs a
 * resolver so Xamarin.Forms resolution reaches that container. Most services are wrapped in Lazy,
 * so each is built once, on first resolve, and pulls its own dependencies from the container at
 * that moment, which lets registrations appear in any order. Get and Resolve forward to
 * Xamarin.Forms DependencyService with a mapped fetch target.
 */
namespace eaSie.Services
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using eaSie.Interfaces;
    using eaSie.Models;
    using eaSie.ViewModels;
    using eaSieAppPlatforms;
    using eaSieAppPlatforms.Interfaces;
    using eaSieAppPlatforms.Services;
    using IdentityModel.OidcClient.Browser;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using Plugin.Settings;
    using Plugin.Settings.Abstractions;
    using Siemens.eaSieClient.Common;
    using Siemens.eaSieClient.Interfaces;
    using Siemens.Welrator.eaSie.Core;
    using Siemens.Welrator.eaSie.Core.Contracts;
    using Siemens.Welrator.eaSie.XamarinRESTServiceClient;
    using Siemens.Welrator.eaSie.XamarinRESTServiceClient.Contracts;
    using TinyIoC;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using DependencyService = Xamarin.Forms.DependencyService;

    /// <summary>
    /// Each instance creates its own container and replaces the global Xamarin.Forms dependency
    /// resolver, so that resolver points at the most recently constructed instance.
    /// </summary>
    public class DefaultDependencyService : Interfaces.IDependencyService
    {
        /// <summary>
        /// Holds every registration made in the constructor; the resolver lambda captures this
        /// instance, so the container stays reachable for as long as that resolver is installed.
        /// </summary>
        private readonly AppContainer container;

        /// <summary>
        /// The arguments are only captured here. lastUserName and isAutoLoginEnabled reach
        /// EaSieSettings when it is first resolved, and cancellationTokenSource is cancelled on
        /// AppInitiator.ShutDown, but only once the connection service has been created.
        /// </summary>
        public DefaultDependencyService(
            string lastUserName, bool isAutoLoginEnabled, CancellationTokenSource cancellationTokenSource)
        {
            this.container = new AppContainer();

            // Collecting control flow related assemblies:
            var assems = new List<Assembly> {
                typeof(App).Assembly,
                typeof(AppContainer).Assembly
            };

            // Registered in Xamarin.Forms' own registry rather than in the container, so
            // DependencyService.Get finds it without going through the resolver installed below.
            DependencyService.Register<IApplicationResources, ApplicationFacade>();

            // The null-conditional covers a missing platform container; platform assemblies, when
            // returned, are appended after the two app assemblies.
            var asms = AppInitiator.PlatformContainer?.GetListDependencyInjectionAssemblies();
            if (asms != null)
            {
                assems.AddRange(asms);
            }

            // The callback receives the container as c; every factory below captures c and
            // resolves its dependencies only when invoked, not while this callback runs.
            this.container.Register(
                assems,
                c =>
                {
                    // Both helpers resolve ILoggerFactory on every call, so each logger comes from
                    // whatever factory is registered when the dependent service is first built.
                    ILogger CreateNamedLogger(string category)
                    {
                        return c.Resolve<ILoggerFactory>().CreateLogger(category);
                    }

                    ILogger<T> CreateDefaultLogger<T>()
                    {
                        return LoggerFactoryExtensions.CreateLogger<T>(c.Resolve<ILoggerFactory>());
                    }

                    // The logger factory is taken from the inner service provider of
                    // IEasieServiceProvider; GetRequiredService throws if none is registered
                    // there. Because of Lazy, that lookup happens once, the first time
                    // ILoggerFactory is resolved.
                    var loggerFactory = new Lazy<ILoggerFactory>(
                        () =>
                        {
                            IEasieServiceProvider serviceProvider =
                                c.Resolve<IEasieServiceProvider>();
                            return serviceProvider.ServiceProvider.GetRequiredService
                                <ILoggerFactory>();
                        });

                    var userSettingsFac = new Lazy<IUserSettingsFactory>(
                        () => new UserSettingsFactory(CreateNamedLogger(nameof(UserSettingsFactory))));

                    var notificationServiceFac = new Lazy<INotificationService>(()
                                                                                    => new NotificationService());

                    var backendContextFac = new Lazy<IBackendContext>(
                        () => new BackendConnectionContext());

                    // BackendConnectionContext is not registered in the container; EaSieSettings
                    // reads backendContextFac.Value directly and is its only consumer here.
                    var eaSieSettings = new Lazy<IEaSieSettings>(
                        () => new EaSieSettings(
                            lastUserName,
                            isAutoLoginEnabled,
                            c.Resolve<IUserSettingsFactory>(),
                            c.Resolve<IConnectionSettingsFactory>(),
                            backendContextFac.Value));

                    var connectionSettingsFac = new Lazy<IConnectionSettingsFactory>(
                        () => new ConnectionSettingsFactory());

                    // CrossSettings.Current is read on the first resolve of ISettings, not while
                    // registering.
                    var settingsProvider = new Lazy<ISettings>(() => CrossSettings.Current);

                    // All four identity values come from the IdentityService section of
                    // IConfiguration; a missing key yields a null Value rather than an exception.
                    // The browser is fetched through Xamarin.Forms DependencyService.Resolve, so
                    // it depends on the resolver installed at the end of the constructor.
                    var oidcIdentitySrv = new Lazy<IOidcIdentityService>(
                        () =>
                    {
                        var configuration = c.Resolve<IConfiguration>();

                        var browser =
                            DependencyService.Resolve<IBrowser>();
                        var options = Options.Create(
                            new OidcIdentityConnectionOptions
                            {
                                ClientId =
                                    configuration.GetSection(
                                            "IdentityService:ClientId")
                                        .Value,
                                RedirectPath = configuration
                                    .GetSection(
                                        "IdentityService:RedirectUri")
                                    .Value,
                                PostLogoutRedirectPath = configuration
                                    .GetSection(
                                        "IdentityService:PostLogoutRedirectUri")
                                    .Value,
                                Scope = configuration
                                    .GetSection(
                                        "IdentityService:Scope")
                                    .Value
                            });

                        return new OidcIdentityService(
                            options,
                            browser,
                            CreateNamedLogger(nameof(OidcIdentityService)));
                    });

                    // Takes eaSieSettings.Value and oidcIdentitySrv.Value directly instead of
                    // resolving them, so it shares the instances those Lazy objects hand to the
                    // IEaSieSettings and IOidcIdentityService registrations.
                    var authenticatorEng = new Lazy<IAuthenticatorEngine>(
                        () =>
                    {
                        var backendOperationFactory =
                            c.Resolve<IBackendOperationFactory>();
                        return new DefaultAuthenticator(
                            eaSieSettings.Value,
                            oidcIdentitySrv.Value,
                            backendOperationFactory,
                            CreateNamedLogger(nameof(DefaultAuthenticator)));
                    });

                    // LoginProvider resolves IConnectionService, whose factory also resolves
                    // IAuthenticatorEngine; both are Lazy, so one engine is built and shared by
                    // the two.
                    var loginProviderFac = new Lazy<ILoginProvider>(
                        () =>
                        {
                            return new LoginProvider(
                                c.Resolve<IConnectionService>(),
                                c.Resolve<IAuthenticatorEngine>(),
                                CreateNamedLogger(nameof(LoginProvider)));
                        });

                    var settingsRepo = new Lazy<ISettingsRepository>(()
                                                                         => new SettingsDataAccess
                                                                             (c.Resolve
                                                                                 <IDatabaseConnection
                                                                                 >()));

                    var messageRepo = new Lazy<IMessagesRepository>(()
                                                                        => new MessagesDataAccess
                                                                            (c.Resolve
                                                                                <IDatabaseConnection
                                                                                >(),
                                                                                CreateNamedLogger
                                                                                    (nameof
                                                                                     (MessagesDataAccess
                                                                                     ))));

                    // Both repositories come through the container, so the state service shares
                    // the single repository instances the registrations below provide.
                    var stateService = new Lazy<IAppStateService>(()
                                                                      => new AppStateService
                                                                          (c.Resolve
                                                                              <ISettingsRepository
                                                                              >(),
                                                                              c.Resolve
                                                                                  <IMessagesRepository
                                                                                  >()));

                    var nfcService = new Lazy<INfcService>(()
                                                               => new NfcService(CreateNamedLogger
                                                                                     (nameof
                                                                                     (NfcService
                                                                                     ))));

                    // Although the type is a message model, the Lazy makes every resolve of
                    // IMessage return the same Message instance.
                    var messageFac
                        = new Lazy<IMessage>(
                            () => new eaSie.Models.Message(CreateNamedLogger(nameof(Message)))
                            );

                    // Built once with the default policies; every HttpHelperFactory created below
                    // receives this same invoker.
                    var httpRetryInvoker = new Lazy<IEasieHttpRetryInvoker>(
                        () =>
                    {
                        var easieHttpRetryMechanism = new EasieHttpRetryMechanism(
                            CreateDefaultLogger<IEasieHttpRetryMechanism>());
                        return easieHttpRetryMechanism.WithDefaultPolicies().Build();
                    });

                    var loginVM = new Lazy<LoginViewModel>(()
                                                               => new LoginViewModel
                                                                   (c.Resolve
                                                                       <IEaSieSettings>(),
                                                                       c.Resolve
                                                                           <ILoginProvider>(),
                                                                       CreateNamedLogger
                                                                           (nameof(LoginViewModel))));

                    var lazyAuthViewModel = new Lazy<AuthenticationViewModel>(()
                                                                                  =>
                        {
                            var authenticatorEngine =
                                c.Resolve<IAuthenticatorEngine>();

                            return new AuthenticationViewModel(
                                authenticatorEngine);
                        });

                    // CurUserSettings is read once, when the view model is first built; if
                    // EaSieSettings later returns a different object from CurUserSettings, this
                    // view model keeps the earlier one.
                    var settingsVM = new Lazy<SettingsViewModel>(()
                                                                     => new SettingsViewModel
                                                                         (c.Resolve
                                                                             <IEaSieSettings>()
                                                                             .CurUserSettings,
                                                                             c.Resolve
                                                                                 <IAppStateService
                                                                                 >(),
                                                                             c.Resolve
                                                                                 <INfcService>(),
                                                                             c.Resolve
                                                                                 <IMessagesRepository
                                                                                 >()));

                    // A single client factory shared by every HttpHelperFactory built below.
                    var httpClientFactory = new Lazy<IEasieHttpClientFactory>(
                        () => new EasieHttpClientFactory(true, CreateDefaultLogger<EasieHttpClientFactory>()));

                    // Unlike the others this is a plain Func, not a Lazy: each resolve of
                    // IHttpHelperFactory builds a new HttpHelperFactory and recomputes the
                    // connection options, so later resolves pick up changed configuration or
                    // connection settings.
                    var httpHelperFactory = new Func<IHttpHelperFactory>(
                        () =>
                    {
                        var configuration = c.Resolve<IConfiguration>();

                        var connectionConfig =
                            this.CreateHttpConnectionConfig(configuration, eaSieSettings);

                        return new HttpHelperFactory(
                            c.Resolve<IEasieHttpClientFactory>(),
                            c.Resolve<IEasieHttpRetryInvoker>(),
                            connectionConfig,
                            Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger
                                <IHttpHelperFactory>(c.Resolve<ILoggerFactory>()));
                    });

                    // The API client is Lazy, so it keeps the IHttpHelperFactory obtained on its
                    // first creation even though that registration yields a fresh factory on each
                    // resolve.
                    var apiClient = new Lazy<IXamarinApiClient>(
                        () => new XamarinApiClient(
                            c.Resolve<IHttpHelperFactory>(),
                            LoggerFactoryExtensions.CreateLogger
                                <IXamarinApiClient>(c.Resolve<ILoggerFactory>())));

                    // Creating the connection service also subscribes to AppInitiator.ShutDown,
                    // and the Lazy ensures that happens once. On shutdown the constructor's token
                    // source is cancelled first, then the service is disposed.
                    var connectionSrv = new Lazy<IConnectionService>(()
                                                                         =>
                        {
                            var settings = c.Resolve<IEaSieSettings>();
                            var fileAccess = c.Resolve<IFileAccess>();
                            var authenticatorEngine =
                                c.Resolve<IAuthenticatorEngine>();
                            // Resolved by concrete type, matching the AuthenticationViewModel
                            // registration below; it shares the authenticator engine resolved on
                            // the line above.
                            var authenticator = c.Resolve<AuthenticationViewModel>();

                            var eaSieConnectionService = new ConnectionService(
                                settings,
                                fileAccess,
                                authenticatorEngine,
                                authenticator,
                                CreateNamedLogger(nameof(ConnectionService)));

                            AppInitiator.ShutDown += (sender, args) =>
                                {
                                    cancellationTokenSource.Cancel();
                                    eaSieConnectionService.Dispose();
                                };

                            return eaSieConnectionService;
                        });

                    // a platform container replaces this with its own service provider
                    var eaSieServices =
                        new Lazy<IEasieServiceProvider>(
                            () => new EasieServiceProvider(selnoVik.LogBuilder.GetBuilder, null, null, null));

                    // The backend operation factory receives the logger factory itself rather than
                    // a logger, resolved when the factory is first built.
                    var eaSieBackendOperationFactory =
                        new Lazy<IBackendOperationFactory>(
                            () => new DefaultBackendOperationFactory(
                                c.Resolve<ILoggerFactory>()));

                    // The Lazy instances above are created when the IoC container calls the registered factories.
                    c.Register<ILoggerFactory>((cont, p) => loggerFactory.Value);
                    // Each delegate returns a Lazy's Value, so although TinyIoC calls the delegate
                    // on every resolve, the object is built once and shared; IHttpHelperFactory,
                    // which calls the Func, is the exception and yields a new object each time.
                    c.Register<IUserSettingsFactory>((cont, p) => userSettingsFac.Value);
                    c.Register<IConnectionSettingsFactory>((cont, p) => connectionSettingsFac.Value);
                    c.Register<ISettings>((cont, p) => settingsProvider.Value);
                    c.Register<ILoginProvider>((cont, p) => loginProviderFac.Value);
                    c.Register<INotificationService>((cont, p) => notificationServiceFac.Value);
                    c.Register<IMessage>((cont, p) => messageFac.Value);
                    // These two are registered by type with AsSingleton, so TinyIoC constructs
                    // each once itself instead of going through a Lazy.
                    c.Register<IUserSettings, UserSettings>().AsSingleton();
                    c.Register<IConnectionSettings, ConnectionSettings>().AsSingleton();
                    c.Register<ISettingsRepository>((cont, p) => settingsRepo.Value);
                    c.Register<IMessagesRepository>((cont, p) => messageRepo.Value);
                    c.Register<IAppStateService>((cont, p) => stateService.Value);
                    c.Register<INfcService>((cont, p) => nfcService.Value);
                    c.Register<IEaSieSettings>((cont, p) => eaSieSettings.Value);
                    c.Register<IEasieHttpClientFactory>((cont, p) => httpClientFactory.Value);
                    c.Register<IXamarinApiClient>((cont, p) => apiClient.Value);
                    c.Register<IOidcIdentityService>((cont, p) => oidcIdentitySrv.Value);
                    c.Register<IConnectionService>((cont, p) => connectionSrv.Value);
                    c.Register<LoginViewModel>((cont, p) => loginVM.Value);
                    c.Register<SettingsViewModel>((cont, p) => settingsVM.Value);
                    c.Register<IHttpHelperFactory>((cont, p) => httpHelperFactory());
                    c.Register<IEasieServiceProvider>((cont, p) => eaSieServices.Value);
                    c.Register<IEasieHttpRetryInvoker>((cont, p) => httpRetryInvoker.Value);
                    c.Register<AuthenticationViewModel>((cont, p) => lazyAuthViewModel.Value);
                    c.Register<IAuthenticatorEngine>((cont, p) => authenticatorEng.Value);
                    c.Register<IBackendOperationFactory>((cont, p) => eaSieBackendOperationFactory.Value);
                });

            // The platform container is joined only after every app registration above is in
            // place.
            if (AppInitiator.PlatformContainer != null)
            {
                this.container.JoinContainerRegistry(AppInitiator.PlatformContainer);
            }

            // Routes Xamarin.Forms dependency resolution to the container.
            // InvalidOperationException, NullReferenceException and AggregateException become a
            // null result; any other exception propagates to the caller. A null instance from the
            // container is also returned as null.
            Xamarin.Forms.Internals.DependencyResolver.ResolveUsing((type, objects) =>
                {
                    try
                    {
                        this.container.Resolve(type, out var instance);
                        return instance;
                    }
                    catch (Exception ex) when (ex is InvalidOperationException
                                               || ex is NullReferenceException
                                               || ex is AggregateException)
                    {
                        return null;
                    }
                });

            // Resolving ILoggerFactory here forces the loggerFactory Lazy, which resolves
            // IEasieServiceProvider, possibly the one from the joined platform container. If the
            // result is null or not an ILoggerFactory, LoggerFactory stays null.
            this.container.Resolve(typeof(ILoggerFactory), out var iloggerFactory);
            if (iloggerFactory != null)
            {
                LoggerFactory = iloggerFactory as ILoggerFactory;
            }
        }

        /// <summary>
        /// A negative fetchTarget uses the parameterless Get, which defaults to a global instance;
        /// any other value is mapped by ConvertFetchTarget. For example, FetchTarget.NewInstance
        /// becomes DependencyFetchTarget.NewInstance and Xamarin.Forms creates a fresh object.
        /// </summary>
        public T Get<T>(FetchTarget fetchTarget = FetchTarget.Singleton) where T : class
        {
            if (fetchTarget < 0)
            {
                return DependencyService.Get<T>();
            }

            return DependencyService.Get<T>(ConvertFetchTarget(fetchTarget));
        }

        /// <summary>
        /// Assigned only at the end of the constructor; null when the container gave no
        /// ILoggerFactory.
        /// </summary>
        public ILoggerFactory LoggerFactory { get; private set; }

        /// <summary>
        /// Xamarin.Forms DependencyService.Resolve asks the resolver installed in the constructor
        /// first and uses its own registry with the mapped target only when that resolver returns
        /// null. Unlike Get, negative values are not special-cased here and map to a global
        /// instance.
        /// </summary>
        public T Resolve<T>(FetchTarget fetchTarget = FetchTarget.Singleton) where T : class
        {
            return DependencyService.Resolve<T>(ConvertFetchTarget(fetchTarget));
        }

        /// <summary>
        /// The ChatBotUri from configuration takes precedence over saved settings. The defaults,
        /// localhost and ConnectionSettings.DefaultHttpsPort, apply only when that URI is empty and
        /// no current connection settings exist.
        /// </summary>
        private IOptions<ConnectionOptions> CreateHttpConnectionConfig(IConfiguration config, Lazy<IEaSieSettings> eaSieSettings)
        {
            var serverIp = "localhost";
            var port = ConnectionSettings.DefaultHttpsPort;

            var infrastrUri = config.GetSection("EaSieRouting:ChatBotUri").Value;
            if (!string.IsNullOrEmpty(infrastrUri))
            {
                // new Uri throws UriFormatException for a string that is not an absolute URI. For
                // a URI with host srv and port 8443, serverIp becomes srv and port 8443; with no
                // explicit port, Uri.Port gives the scheme default, 443 for https.
                var configUri = new Uri(infrastrUri);

                serverIp = configUri.Host;
                port = configUri.Port;
            }
            else
            {
                // Reading eaSieSettings.Value constructs EaSieSettings on first use, which
                // resolves the user and connection settings factories. The null checks cover both
                // a null Value and a null CurConnectionSettings.
                var conn = eaSieSettings.Value?.CurConnectionSettings;

                if (conn != null)
                {
                    serverIp = conn.ServerAddress;
                    port = conn.Port;
                }
            }

            // The path prefix is read from configuration whichever branch chose the host and port,
            // and is null when the key is missing.
            return Options.Create(
                new ConnectionOptions
                {
                    InfrastructureIp = serverIp,
                    InfrastructurePort = port,
                    InfrastructurePathPrefix =
                        config.GetSection("EaSieRouting:ChatBotPathPrefix").Value
                });
        }

        /// <summary>
        /// Only NewInstance maps to DependencyFetchTarget.NewInstance; every other value, Singleton
        /// included, becomes GlobalInstance.
        /// </summary>
        private static DependencyFetchTarget ConvertFetchTarget(FetchTarget fetchTarget)
        {
            return fetchTarget == FetchTarget.NewInstance
                       ? DependencyFetchTarget.NewInstance
                       : DependencyFetchTarget.GlobalInstance;
        }
    }
}
