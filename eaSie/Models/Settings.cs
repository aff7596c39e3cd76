/*
 * Global holder for the current user settings, the display state and a lazily created connection
 * state. SetCurrentUser subscribes once to connection state changes, and RemoveUser unsubscribes.
 * The handler maps each reported code to the default or the error display state.
 */
using System;
using eaSie.Interfaces;
using eaSieAppPlatforms;
using eaSieAppPlatforms.Services;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace eaSie.Models
{
    /// <summary>
    ///     Observable settings class to provide some properties to, e.g. used for data bindings in the UI.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Created only on the first read of ConnectionState.
        /// </summary>
        private static Lazy<IConnectionState> _connectionState;

        /// <summary>
        /// Guards against subscribing the handler more than once across repeated SetCurrentUser
        /// calls.
        /// </summary>
        private static bool _addedStateChangedEvent;

        public static UserSettings User { get; private set; }

        public static DisplayStates DisplayStates { get; }

        public static IConnectionState ConnectionState => _connectionState.Value;

        static Settings()
        {
            // Runs on first access to Settings, so IApplicationResources has to be registered with
            // DependencyService by then.
            DisplayStates = new DisplayStates(DependencyService.Resolve<IApplicationResources>());
            _connectionState = new Lazy<IConnectionState>(() => new ConnectionState());
        }

        public static void SetCurrentUser()
        {
            if (!_addedStateChangedEvent)
            {
                var connectionSrv = DependencyService.Resolve<eaSieAppPlatforms.Interfaces.IConnectionService>();
                connectionSrv.ConnectionStateChanged += OnConnectionStateChanged;
                _addedStateChangedEvent = true;
            }

            var enteredSettings = DependencyService.Resolve<eaSieAppPlatforms.Interfaces.IEaSieSettings>();
            // If the current settings are not a UserSettings, the `as` cast gives null and the
            // warning below is logged.
            User = enteredSettings.CurUserSettings as UserSettings;
            // Lets bindings refresh once the new user is in place.
            User?.SendNotificationChanged();

            if (User == null)
            {
                var logfact = DependencyService.Resolve<ILoggerFactory>();
                var log = logfact.CreateLogger("Settings");
                log.LogWarning("Invalid current user settings.");
            }
        }

        public static void RemoveUser()
        {
            User = null;
            // Resets the display to the connected look before unsubscribing.
            DisplayStates.SwitchStateToDefault();
            if (_addedStateChangedEvent)
            {
                var connectionSrv = DependencyService.Resolve<eaSieAppPlatforms.Interfaces.IConnectionService>();
                connectionSrv.ConnectionStateChanged -= OnConnectionStateChanged;
                _addedStateChangedEvent = false;
            }
        }

        public static void OnConnectionStateChanged(object sender, ReportAppStateEventArgs args)
        {
            // Null args give a null code, and nothing changes.
            var code = args?.InternalCode;
            if (code.HasValue)
            {
                // Codes not listed here leave the display state as it is.
                switch (code.GetValueOrDefault())
                {
                    case ConnectionCodeEnum.Ok:
                    case ConnectionCodeEnum.Busy:
                    case ConnectionCodeEnum.Connected:
                    case ConnectionCodeEnum.ConnectionRestored:
                    {
                        DisplayStates.SwitchStateToDefault();
                        break;
                    }
                    case ConnectionCodeEnum.ErrorNotAvailable:
                    case ConnectionCodeEnum.ErrorNotConnected:
                    case ConnectionCodeEnum.ErrorUnknown:
                    case ConnectionCodeEnum.ErrorUnknownClient:
                    case ConnectionCodeEnum.ExceptionOccurred:
                    case ConnectionCodeEnum.InsufficientPrivilege:
                    case ConnectionCodeEnum.ServiceCommunicationError:
                    case ConnectionCodeEnum.AuthenticationFailed:
                    {
                        DisplayStates.SwitchStateToError();
                        break;
                    }
                }

            }
        }
    }
}
