using Microsoft.Extensions.FileProviders;

namespace eaSieAppPlatforms.Interfaces
{
    /// <summary>
    /// File provider for the configuration files of the app.
    /// </summary>
    public interface IConfigFileProvider : IFileProvider
    {
    }
}
