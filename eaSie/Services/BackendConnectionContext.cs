using eaSieAppPlatforms.Interfaces;

namespace eaSie.Services
{
    /// <summary>
    /// Some general context information concerning the connection to the backend.
    /// </summary>
    internal class BackendConnectionContext : IBackendContext
    {
        public string LastBackendErrorMessage { get; set; }

        /// <summary>
        /// Null and empty messages both count as no error, so either clears the error state.
        /// </summary>
        public bool HasError
        {
            get { return !string.IsNullOrEmpty(LastBackendErrorMessage); }
        }
    }
}
