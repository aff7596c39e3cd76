using System.Threading.Tasks;

namespace Siemens.eaSieClient.Interfaces
{
    /// <summary>
    /// Retrieves an auth token from eaSieBackend.
    /// </summary>
    public interface IAuthTokenProvider
    {
        /// <summary>
        /// Retrieves the auth token from eaSieBackend.
        /// </summary>
        /// <returns>the auth token as string</returns>
        Task<string> RetrieveAuthTokenAsync();
    }
}
