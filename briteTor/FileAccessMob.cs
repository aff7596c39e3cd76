using eaSieAppPlatforms.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace briteTor
{
    /// <summary>
    /// IFileAccess implementation for mobile devices in C# code.
    /// Use abstract class to keep the downloaded files so that the implementations become platform-specific.
    /// Also, we don't want to provide the interface for setting the stream for downloaded file.
    /// </summary>
    public abstract class FileAccessMob : IFileAccess
    {
        /// <summary>
        /// Default subdirectory set by the constructor; DeleteDownloads also falls back to it when
        /// given a null or empty subdirectory.
        /// </summary>
        private const string EaSieDocumentsSubDirDefault = "evviMexDocuments";

        /// <summary>
        /// Subdirectory under which the downloaded files reside.
        /// </summary>
        public string EaSieDocumentsSubDir { get; set; }

        /// <summary>
        /// Test if the path exists.
        /// </summary>
        /// <param name="path">Path to be tested.</param>
        /// <returns><c>true</c> if file exists, <c>false</c> if not.</returns>
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected FileAccessMob()
        {
            EaSieDocumentsSubDir = EaSieDocumentsSubDirDefault;
        }

        /// <summary>
        /// The async get the resource as a file, copy it in the IFileAccess-specific right place for application
        /// and return its full path for subsequent access.
        /// </summary>
        /// <param name="resourceName">The resource file to copy.</param>
        /// <param name="fileName">Where to copy the file (name and directory where it should end up)
        /// relative to the download root path for a given IFileAccess implementation.</param>
        /// <returns>actual place where the file is copied and its path. </returns>
        public async Task<string> GetAsync(string resourceName, string fileName)
        {
            // The stream is disposed when the method returns, after its bytes are copied. If
            // GetResourceStream yields null, the using statement accepts it and an empty byte
            // array is passed to SaveAsync.
            using var resourceStream = GetResourceStream(resourceName);
            var fileBytes = ToByteArray(resourceStream);
            var filePath = await SaveAsync(fileBytes, fileName);
            return filePath;
        }

        /// <summary>
        /// Save a given array of byte as a file at a given path.
        /// </summary>
        /// <param name="bytes">The bytes to write to a file.</param>
        /// <param name="fileName">Where to store the file (name and directory where it should end up) relative to the 
        /// download root path for a given IFileAccess implementation.</param>
        /// <returns></returns>
        public abstract Task<string> SaveAsync(byte[] bytes, string fileName);

        /// <summary>
        /// Delete Download directory of the current user. Since subfolders can be different
        /// in each implementation, we need to provide a path to work with.
        /// </summary>
        /// <param name="subDir">Parishes, courses, tza, or similar.</param>
        public bool DeleteDownloads(string subDir)
        {
            // A null or empty argument targets the default documents subdirectory, never the whole
            // download root.
            if (string.IsNullOrEmpty(subDir))
            {
                subDir = EaSieDocumentsSubDir;
            }

            var downloadPath = GetDownloadPath(subDir);

            // A null or empty download path leaves nothing to delete and still counts as success.
            if (!string.IsNullOrEmpty(downloadPath))
            {
                try
                {
                    // Recursive delete of the folder and everything in it. A missing folder raises
                    // DirectoryNotFoundException, which is an IOException, so it returns false
                    // too. Other exception types propagate.
                    Directory.Delete(downloadPath, true);
                }
                catch (IOException) // happens on emulators
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Open a document with specified path usding default application.
        /// </summary>
        /// <param name="path">Document path.</param>
        /// <returns></returns>
        public async Task<bool> OpenAsync(string path)
        {
            // Returns false for a null or nonexistent path without starting the launcher.
            if (path == null || !File.Exists(path))
            {
                return false;
            }

            var openFileResult = Launcher.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(path),
            });

            await openFileResult.ConfigureAwait(false);
            return !openFileResult.IsFaulted;
        }

        /// <summary>
        /// Store a specified set of bytes under the root folder of the app using SpecialFolder.LocalApplicationData.
        /// </summary>
        /// <param name="bytes">Array of bytes to store.</param>
        /// <param name="fileName">Where to store the file (name and directory where it should end up) relative to the 
        /// download root path for a given IFileAccess implementation.</param>
        /// <param name="storageFolder">Storage folder in the root folder.</param>
        /// <returns>Task with stored path.</returns>
        public async Task<string> StoreFile(
            byte[] bytes,
            string fileName,
            string storageFolder)
        {
            // fileName may contain subfolders, e.g. "a/b.pdf" under the storage folder. If
            // fileName is rooted, Path.Combine drops storageFolder.
            var filePath = Path.Combine(storageFolder, fileName);

            try
            {
                var fileFolderPath = Path.GetDirectoryName(filePath);
                // CreateDirectory builds every missing level of the folder chain. No folder part
                // means the file goes directly into the current location.
                if (!string.IsNullOrEmpty(fileFolderPath) &&
                    !Directory.Exists(fileFolderPath))
                {
                    Directory.CreateDirectory(fileFolderPath);
                }

                // FileMode.Create overwrites an existing file of the same name.
                using var fileStream = File.Open(filePath, FileMode.Create);
                await fileStream.WriteAsync(bytes, 0, bytes?.Length ?? 0);
            }
            catch (Exception e) when (
                e is IOException ||
                e is SystemException ||
                e is ObjectDisposedException)
            {
                // Every caught failure returns an empty string instead of a path, so callers must
                // test for it. SystemException also covers IOException and
                // ObjectDisposedException.
                return string.Empty;
            }
            return filePath;
        }

        /// <summary>
        /// Convert a stream to an array of bytes using default Copy To functionality.
        /// </summary>
        /// <param name="stream">Stream to convert.</param>
        /// <returns>An array of bytes including stream content.</returns>
        private static byte[] ToByteArray(Stream stream)
        {
            if (stream == null)
            {
                return Array.Empty<byte>();
            }

            // Requires a seekable stream with a known Length. Reading starts from the beginning
            // regardless of the current position.
            stream.Position = 0;
            var bytes = new byte[stream.Length];
            var offset = 0;
            // Read may return fewer bytes than requested, so the loop advances the offset until
            // Length is reached. For example, a 10-byte stream read as 6 then 4 bytes ends at
            // offset 10.
            while (offset != stream.Length)
            {
                offset += stream.Read(bytes, offset, Convert.ToInt32(stream.Length) - offset);
            }
            return bytes;
        }

        /// <summary>
        /// Get the resource stream by its name. Since this is resource-specific, we need to
        /// implement platform-specific code.
        /// </summary>
        /// <param name="resourceName">Name of the file resource. If need to get from a subdirectory,
        /// it needs to be part of a resource name as well.</param>
        /// <returns>File resource stream.</returns>
        public abstract Stream GetResourceStream(string resourceName);

        /// <summary>
        /// Get the full path to the directory with downloaded files.
        /// </summary>
        /// <param name="subDir">Subdirectory name under main one. If empty, will use the default one.</param>
        /// <returns>The full path to the directory with downloaded files.</returns>
        public abstract string GetDownloadPath(string subDir);
    }
}
