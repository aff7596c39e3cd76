namespace eaSieAppPlatforms
{
    /// <summary>
    /// State of the connection to the backend, reported to the app.
    /// </summary>
    public enum ConnectionCodeEnum
    {
        /// <summary>
        /// Values number from 0 in order, so default is Undefined; inserting a member shifts every
        /// later value.
        /// </summary>
        Undefined,
        Ok,
        Busy,
        Connected,
        Disconnected,
        ConnectionLost,
        ConnectionRestored,
        AccessTokenExpired,
        AuthenticationError,
        AuthenticationFailed,
        Unauthorized,
        InsufficientPrivilege,
        ServiceCommunicationError,
        ExceptionOccurred,
        ErrorNotAvailable,
        ErrorNotConnected,
        ErrorUnknown,
        ErrorUnknownClient
    }
}
