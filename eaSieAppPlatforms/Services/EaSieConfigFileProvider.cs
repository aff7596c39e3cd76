/*
 * Maps each requested subpath to a new EaSieConfigFileInfo over the injected IFileAccess, so every
 * lookup probes the resource by opening a stream. Directory listing and change watching both
 * return null.
 */
using eaSieAppPlatforms.Interfaces;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace eaSieAppPlatforms.Services
{
    /// <summary>
    /// Reads embedded resource files only, but not from file system
    /// </summary>
    public class EaSieConfigFileProvider : IConfigFileProvider
    {
        private readonly IFileAccess resourceFileAccess;
        public EaSieConfigFileProvider(IFileAccess eaSieResourceAccess)
        {
            this.resourceFileAccess = eaSieResourceAccess;
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            return new EaSieConfigFileInfo(subpath, this.resourceFileAccess);
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return null;
        }

        public IChangeToken Watch(string filter)
        {
            return null;
        }
    }
}
