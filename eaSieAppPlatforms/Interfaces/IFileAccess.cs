/*
 * File access of the platform: checks files, reads resources, saves bytes under a file name, opens
 * files, and finds or deletes download folders by subfolder name.
 */
using System.IO;
using System.Threading.Tasks;

namespace eaSieAppPlatforms.Interfaces
{
    public interface IFileAccess
    {
        bool FileExists(string path);

        Task<string> GetAsync(string resourceName, string fileName);

        Task<string> SaveAsync(byte[] bytes, string fileName);

        bool DeleteDownloads(string subDir);

        Task<bool> OpenAsync(string path);

        Stream GetResourceStream(string resourceName);

        string GetDownloadPath(string subDir);
    }
}
