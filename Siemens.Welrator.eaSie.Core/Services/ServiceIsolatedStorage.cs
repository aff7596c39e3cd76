using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Extensions.Logging;
using Siemens.Welrator.eaSie.Core.Extensions;

namespace Siemens.Welrator.eaSie.Core.Services
{
    /// <summary>
    /// Service isolated storage.
    /// </summary>
    public class ServiceIsolatedStorage
    {
        private readonly ILogger log;
        /// <summary>
        /// Created on first access to IsolatedStorageRoot and kept for the lifetime of this
        /// instance.
        /// </summary>
        private IsolatedStorageFile isolatedStorageRoot;
        /// <summary>
        /// Empty unless a subdirectory is given, so every path then resolves directly under the
        /// store root.
        /// </summary>
        private readonly String isolatedSubDirectory = String.Empty;
        /// <summary>
        /// Carries the trailing slash so names can be appended directly: subDirectory "logs" and
        /// file "a.txt" give "logs/a.txt".
        /// </summary>
        private readonly String isolatedSubDirectoryPath = String.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.Services.ServiceIsolatedStorage"/> class.
        /// </summary>
        /// <param name="subDirectory">Sub directory.</param>
        /// <param name="log">Log.</param>
        public ServiceIsolatedStorage(String subDirectory, ILogger log)
        {
            this.log = log;
            /* the sub directory to put storage delegation to.
             */
            if (!String.IsNullOrEmpty(subDirectory))
            {
                isolatedSubDirectory = subDirectory;
                isolatedSubDirectoryPath = subDirectory + "/";
            }
        }

        /// <summary>
        /// Gets the isolated storage root.
        /// </summary>
        /// <value>The isolated storage root.</value>
        public IsolatedStorageFile IsolatedStorageRoot
        {
            get
            {
                /* take the first context available for the current application.
                 * we do not operate across app domains yet.
                 * and we might want to separate vendor apps and protect each others data.
                 */
                if (isolatedStorageRoot == null)
                {
                    try
                    {
                        // The store is scoped to the current user and application.
                        isolatedStorageRoot = IsolatedStorageFile.GetUserStoreForApplication();
                    }
                    catch (IsolatedStorageException e)
                    {
                        // The exception is logged and rethrown unchanged, and the field stays
                        // null, so the next access tries again.
                        log.LogError(string.Format("ServiceIsolatedStorage::IsolatedStorageRoot: Failed to generate isolated storage: {0}", e));
                        throw;
                    }
                    finally
                    {
                        // The finally block also runs when the store could not be obtained, so
                        // setup happens only when the field was assigned.
                        if (isolatedStorageRoot != null)
                        {
                            // GetStorageDirectory reads IsolatedStorageRoot again; the field is
                            // already set, so the getter returns at once instead of recursing.
                            log.LogInformation("Using isolated storage root directory: " + GetStorageDirectory());
                            // The subdirectory is created on first access, before any method
                            // prepends its path.
                            isolatedStorageRoot.CreateDirectory(isolatedSubDirectory);
                        }
                    }
                }

                return isolatedStorageRoot;
            }
        }

        /// <summary>
        /// Gets the storage directory.
        /// </summary>
        /// <returns>The storage directory.</returns>
        public String GetStorageDirectory()
        {
            /* msdn: IsolatedStorageFile.RootDirectory is not well-defined. 
             * For security reasons, use IsoStorageFile::GetRootDirectory() 
             * to discover the location of the isolated store.
             * we use the extension method implementation IsfExtension.GetUserRootDirectory
             */
            return IsfExtension.GetUserRootDirectory(IsolatedStorageRoot) + isolatedSubDirectory;
        }

        /// <summary>
        /// Creates the storage file.
        /// </summary>
        /// <returns>The storage file.</returns>
        /// <param name="fileName">File name.</param>
        public IsolatedStorageFileStream CreateStorageFile(String fileName)
        {
            return IsolatedStorageRoot.CreateFile(isolatedSubDirectoryPath + fileName);
        }

        /// <summary>
        /// Deletes the storage.
        /// </summary>
        public void DeleteStorage()
        {
            // Called on the store root, not on a subdirectory path.
            IsolatedStorageRoot.WipeStore(log);
        }

        /// <summary>
        /// Creates the storage directory.
        /// </summary>
        /// <returns><c>true</c>, if storage directory was created, <c>false</c> otherwise.</returns>
        /// <param name="dirName">Dir name.</param>
        public bool CreateStorageDirectory(String dirName)
        {
            IsolatedStorageRoot.CreateDirectory(isolatedSubDirectoryPath + dirName);
            // Always true; a failure surfaces as an exception, not as false.
            return true; // boolean as OpenFile()
        }

        /// <summary>
        /// Storages the file exists.
        /// </summary>
        /// <returns><c>true</c>, if file exists was storaged, <c>false</c> otherwise.</returns>
        /// <param name="fileName">File name.</param>
        public bool StorageFileExists(String fileName)
        {
            return IsolatedStorageRoot.FileExists(isolatedSubDirectoryPath + fileName);
        }

        /// <summary>
        /// Storages the directory exists.
        /// </summary>
        /// <returns><c>true</c>, if directory exists was storaged, <c>false</c> otherwise.</returns>
        /// <param name="dirName">Dir name.</param>
        public bool StorageDirectoryExists(String dirName)
        {
            return IsolatedStorageRoot.DirectoryExists(isolatedSubDirectoryPath + dirName);
        }

        /// <summary>
        /// Gets the storage file.
        /// </summary>
        /// <returns>The storage file.</returns>
        /// <param name="fileName">File name.</param>
        public IsolatedStorageFileStream GetStorageFile(String fileName)
        {
            var path = isolatedSubDirectoryPath + fileName;
            // A missing file yields null instead of an exception; callers must check for null and
            // dispose the stream.
            if (IsolatedStorageRoot.FileExists(path))
                return IsolatedStorageRoot.OpenFile(path, FileMode.Open);
            return null;
        }

        /// <summary>
        /// Deletes the storage file.
        /// </summary>
        /// <returns><c>true</c>, if storage file was deleted, <c>false</c> otherwise.</returns>
        /// <param name="fileName">File name.</param>
        public bool DeleteStorageFile(String fileName)
        {
            var path = isolatedSubDirectoryPath + fileName;
            // Only deletion turns backslashes into forward slashes: "a\\b.txt" under "logs"
            // becomes "logs/a/b.txt".
            path = path.Replace('\\', '/');
            if (IsolatedStorageRoot.FileExists(path))
            {
                IsolatedStorageRoot.DeleteFile(path);
                // True only if the file is really gone after deletion.
                return !IsolatedStorageRoot.FileExists(path);
            }

            // False also means there was nothing to delete.
            return false;
        }
    }
}
