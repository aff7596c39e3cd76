namespace eaSieAppPlatforms
{
    /// <summary>
    /// Network failure of an authentication.
    /// </summary>
    public enum NetworkCodeEnum
    {
        /// <summary>
        /// The connection could not be opened at all, as opposed to a timeout.
        /// </summary>
        ConnectionNotEstablished,
        Timeout
    }
}
