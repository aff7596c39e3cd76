namespace eaSie.Interfaces
{
    /// <summary>
    ///     The state of the connection to the backend.
    /// </summary>
    public interface IConnectionState
    {
        bool IsLoggedIn { get; }

        bool IsLoginInProgress { get; }

        bool IsSseConnected { get; }

        bool ReconnectIsNecessary { get; }

        bool IsConnectionOnHold { get; }

        void SetLoginInProgressState(bool state);

        void SetSseState(bool state);

        /// <summary>
        /// App sets this to true in OnSleep and back to false in OnResume.
        /// </summary>
        void SetConnectionOnHold(bool state);
    }
}
