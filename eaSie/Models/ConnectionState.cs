/*
 * Tracks the client's connection status: the login flag, whether the SSE stream is up, whether the
 * connection is on hold, and whether a reconnect is due. The login flag is read live from a login
 * provider; the other flags are plain fields that callers set through the Set methods. Reconnect
 * need is derived from the time of the last SSE tick recorded by SetSseState(true).
 */
using eaSie.Interfaces;
using System;

using Xamarin.Forms;

using IConnectionState = eaSie.Interfaces.IConnectionState;

namespace eaSie.Models
{
    /// <summary>
    ///     Implements the <see cref="eaSie.Interfaces.IConnectionState" /> interface.
    ///     Check the state of the connection to the backend.
    /// </summary>
    /// <seealso cref="eaSie.Interfaces.IConnectionState" />
    public class ConnectionState : IConnectionState
    {
        private readonly ILoginProvider _loginProvider;
        private bool _loginInProgress;
        /// <summary>
        /// Starts at MaxValue, so UtcNow minus it is negative and no reconnect is reported until
        /// the first tick.
        /// </summary>
        private DateTimeOffset _lastSseTick = DateTimeOffset.MaxValue;
        private bool _sseStreamConnected;
        private bool _isOnHoldState;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectionState" /> class.
        /// </summary>
        public ConnectionState()
        {
            // Resolved once here, so a login provider must already be registered before this
            // object is built.
            _loginProvider = DependencyService.Resolve<ILoginProvider>();
        }

        /// <inheritdoc />
        public bool IsLoggedIn { get { return _loginProvider.IsLoggedIn; } }

        /// <inheritdoc />
        public bool IsLoginInProgress { get { return _loginInProgress; } }

        /// <inheritdoc />
        public bool IsSseConnected { get { return _sseStreamConnected; } }

        /// <inheritdoc />
        public bool ReconnectIsNecessary
        {
            get
            {
                var reconnectNecessary = false;
                var passedTime = DateTimeOffset.UtcNow - _lastSseTick;
                // Strictly more than two minutes: with a tick at 10:00:00, 10:02:00 gives false
                // and 10:02:01 gives true.
                if (passedTime > TimeSpan.FromMinutes(2))
                {
                    reconnectNecessary = true;
                }

                return reconnectNecessary;
            }
        }

        /// <inheritdoc />
        public bool IsConnectionOnHold { get { return _isOnHoldState; } }

        /// <inheritdoc />
        public void SetLoginInProgressState(bool state)
        {
            _loginInProgress = state;
        }

        /// <inheritdoc />
        public void SetSseState(bool state)
        {
            if (state)
            {
                // Only true refreshes the tick; false keeps the old time, so the elapsed time
                // keeps growing toward a reconnect.
                _lastSseTick = DateTimeOffset.UtcNow;
            }

            _sseStreamConnected = state;
        }

        /// <inheritdoc />
        public void SetConnectionOnHold(bool state)
        {
            _isOnHoldState = state;
        }
    }
}
