namespace eaSieAppPlatforms.Interfaces
{
    /// <summary>
    /// State of the current backend connection.
    /// </summary>
    public interface IBackendContext
    {
        string LastBackendErrorMessage { get; set; }

        /// <summary>
        /// HasError has no setter; only LastBackendErrorMessage can be assigned.
        /// </summary>
        bool HasError { get; }
    }
}
