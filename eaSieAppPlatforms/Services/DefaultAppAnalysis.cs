using System.IO;
using System.Linq;
using eaSieAppPlatforms.Interfaces;
using Microsoft.Extensions.FileProviders;

namespace eaSieAppPlatforms.Services
{
    /// <summary>
    /// The app's log file in the root of the file provider, and a stream to read it back.
    /// </summary>
    public class DefaultAppAnalysis : IAppAnalysis
    {
        private readonly IFileAccess fileAccess;
        private readonly IFileProvider fileProvider;
        private readonly string logFileName;

        public DefaultAppAnalysis(IFileAccess fileAccess, IFileProvider fileProvider, string logFileName)
        {
            this.fileAccess = fileAccess;
            this.fileProvider = fileProvider;
            this.logFileName = logFileName;
        }

        /// <summary>
        /// Path of the base name only, which the rolled files differ from; may be null when the
        /// provider has no physical files.
        /// </summary>
        public string LogFilePathBaseName => fileProvider.GetFileInfo(logFileName).PhysicalPath;

        /// <summary>
        /// Opens the newest log file: the logger rolls it daily and by size, adding date and number to the base name.
        /// </summary>
        public Stream DebugLogStream
        {
            get
            {
                string nameStart = Path.GetFileNameWithoutExtension(logFileName);
                string nameEnd = Path.GetExtension(logFileName);

                // Only the provider root is searched, matching by base-name prefix and extension,
                // e.g. app.log matches app_2.log. Newest LastModified comes first, and a listed
                // file whose physical path no longer exists is skipped.
                var logFile = fileProvider.GetDirectoryContents(string.Empty)
                    .Where(file => !file.IsDirectory && file.Name.StartsWith(nameStart) && file.Name.EndsWith(nameEnd))
                    .OrderByDescending(file => file.LastModified)
                    .FirstOrDefault(file => fileAccess.FileExists(file.PhysicalPath));

                // Null when no matching log file exists.
                return logFile?.CreateReadStream();
            }
        }
    }
}
