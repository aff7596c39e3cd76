/*
 * Client id, server address and port of the backend connection.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IConnectionSettings
    {
        string ClientId { get; set; }

        string ServerAddress { get; set; }

        int Port { get; set; }
    }
}
