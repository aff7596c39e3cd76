using System.IO;
using System;
using Microsoft.Extensions.Logging;

namespace Siemens.Welrator.eaSie.Core.Services
{
    /// <summary>
    /// Service file storage.
    /// </summary>
    public class ServiceFileStorage
    {
        private readonly ILogger log;
        private readonly String fileStorageRoot = null;
        private readonly ServiceIsolatedStorage isoStore = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.Services.ServiceFileStorage"/> class.
        /// </summary>
        /// <param name="log">Log.</param>
        public ServiceFileStorage(ILogger log)
            : this(null, null, log)
        {
            this.log = log;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.Services.ServiceFileStorage"/> class.
        /// </summary>
        /// <param name="storageDirectory">Storage directory.</param>
        /// <param name="subDirectory">Sub directory.</param>
        /// <param name="log">Log.</param>
        public ServiceFileStorage(String storageDirectory, String subDirectory, ILogger log)
        {
            this.log = log;
            fileStorageRoot = storageDirectory;
            // A null or empty storageDirectory selects isolated storage under subDirectory.
            // Otherwise a plain directory is used, with subDirectory appended. Neither directory
            // is created here.
            if (String.IsNullOrEmpty(fileStorageRoot))
            {
                isoStore = new ServiceIsolatedStorage(subDirectory, this.log);
                fileStorageRoot = isoStore.GetStorageDirectory();
                return;
            }

            // add isolated sub folder to file storage directory stem.
            if (!String.IsNullOrEmpty(subDirectory))
                fileStorageRoot = Path.Combine(fileStorageRoot, subDirectory);
        }

        /// <summary>
        /// Determines whether _theFile instance is locked.
        /// </summary>
        /// <returns><c>true</c> if is file locked the specified _theFile; otherwise, <c>false</c>.</returns>
        /// <param name="_theFile">The file.</param>
        public static bool IsFileLocked(FileInfo _theFile)
        {
            try
            {
                if (_theFile == null)
                    throw new ArgumentNullException("_theFile");

                // Flags are matched by name in the enum string, so "ReadOnly, Archive" counts.
                // Temporary, read-only and system files are reported as locked without being
                // opened.
                if (_theFile.Attributes.ToString().Contains(FileAttributes.Temporary.ToString()) ||
                    _theFile.Attributes.ToString().Contains(FileAttributes.ReadOnly.ToString()) ||
                    _theFile.Attributes.ToString().Contains(FileAttributes.System.ToString()))
                {
                    return true;
                }

                /* test for file lock attempt */
                using (_theFile.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Opening with FileShare.None succeeds only when no other handle is open.
                    return false;
                }
            }
            catch (IOException)
            {
                // This catches IOException, including sharing violations and
                // FileNotFoundException. UnauthorizedAccessException is not caught and propagates.
                return true;
            }
        }

        /// <summary>
        /// Gets the storage directory.
        /// </summary>
        /// <returns>The storage directory.</returns>
        public String GetStorageDirectory()
        {
            if (String.IsNullOrEmpty(fileStorageRoot))
                return isoStore.GetStorageDirectory();
            return fileStorageRoot;
        }

        /// <summary>
        /// Creates the storage file.
        /// </summary>
        /// <returns>The storage file.</returns>
        /// <param name="fileName">File name.</param>
        public FileStream CreateStorageFile(String fileName)
        {
            // A name containing '/' or '\' gets its parent directories created first. For example,
            // "a\b\c.txt" becomes "a/b/c.txt", which creates "a" and then "a/b".
            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            /* create potentially required sub directories first. 
             */
            if (fileName.Contains("/") || fileName.Contains("\\"))
            {
                // replace file separator to xplatform specific
                fileName = fileName.Replace("\\", "/");
                CreateStorateDirectories(fileName);
            }

            // use isolated storage
            if (isoStore != null)
                return isoStore.CreateStorageFile(fileName);

            // CreateNew throws IOException if the file already exists. FileShare.Delete lets
            // others delete the file while it is open.
            return new FileStream(Path.Combine(fileStorageRoot, fileName), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Delete);
        }

        /// <summary>
        /// Storages the file exists.
        /// </summary>
        /// <returns><c>true</c>, if file exists was storaged, <c>false</c> otherwise.</returns>
        /// <param name="fileName">File name.</param>
        public bool StorageFileExists(String fileName)
        {
            // use isolated storage
            if (isoStore != null)
                return isoStore.StorageFileExists(fileName);

            // Names are relative to the storage root. Path.Combine discards the root if fileName
            // is absolute.
            return File.Exists(Path.Combine(fileStorageRoot, fileName));
        }

        /// <summary>
        /// Gets the storage file.
        /// </summary>
        /// <returns>The storage file.</returns>
        /// <param name="fileName">File name.</param>
        public FileStream GetStorageFile(String fileName)
        {
            // use isolated storage
            if (isoStore != null)
                return isoStore.GetStorageFile(fileName);

            // FileMode.Open throws FileNotFoundException when the file is missing.
            return new FileStream(Path.Combine(fileStorageRoot, fileName), FileMode.Open, FileAccess.ReadWrite, FileShare.Delete);
        }

        /// <summary>
        /// Deletes the storage file.
        /// </summary>
        /// <returns><c>true</c>, if storage file was deleted, <c>false</c> otherwise.</returns>
        /// <param name="fileName">File name.</param>
        public bool DeleteStorageFile(String fileName)
        {
            // use isolated storage
            if (isoStore != null)
                return isoStore.DeleteStorageFile(fileName);

            // use regular file presence
            var filePath = Path.Combine(fileStorageRoot, fileName);
            // A missing file throws FileNotFoundException. Being an IOException, it is logged
            // below and the method returns false.
            var deleted = false;
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    // Success is confirmed by checking that the file is gone.
                    deleted = !File.Exists(filePath);
                }
                else
                    throw new FileNotFoundException(filePath + " does not exist");
            }
            catch (DirectoryNotFoundException e)
            {
                CommonFileErrorHandler(this.log, filePath, e);
            }
            catch (IOException e)
            {
                CommonFileErrorHandler(this.log, filePath, e);
            }
            catch (UnauthorizedAccessException e)
            {
                CommonFileErrorHandler(this.log, filePath, e);
            }

            return deleted;
        }

        /// <summary>
        /// Gets the files.
        /// </summary>
        /// <returns>The files.</returns>
        /// <param name="subDirectory">Sub directory.</param>
        /// <param name="pattern">Pattern.</param>
        public String[] GetFiles(String subDirectory, String pattern)
        {
            // Returns an empty array when the storage or search directory is missing.
            String[] matchedFiles = new String[] { };
            String storageDirectory = GetStorageDirectory();
            if (Directory.Exists(storageDirectory))
            {
                String searchDir = Path.Combine(storageDirectory, subDirectory);
                if (Directory.Exists(searchDir))
                {
                    matchedFiles = Directory.GetFiles(searchDir, pattern);
                    // cut of leading file storage directory from file names.
                    for (int i = 0; i < matchedFiles.Length; i++)
                    {
                        String fullFileName = matchedFiles[i];
                        // Names are made relative to the storage root, not to searchDir, and use
                        // '/'. For example, root "/s" and match "/s/in/a.txt" give "in/a.txt".
                        String relFileName = Path.GetRelativePath(storageDirectory, fullFileName);
                        relFileName = relFileName.Replace("\\", "/");
                        matchedFiles[i] = relFileName;
                    }
                }
            }
            return matchedFiles;
        }

        /// <summary>
        /// Moves the file to folder.
        /// </summary>
        /// <returns><c>true</c>, if file to folder was moved, <c>false</c> otherwise.</returns>
        /// <param name="srcPath">Source path.</param>
        /// <param name="targetPath">Target path.</param>
        public bool MoveFileToFolder(String srcPath, String targetPath)
        {
            bool IsSuccessfullyMoved = false;
            String fileStorageDir = GetStorageDirectory();

            String targetFullPath = Path.Combine(fileStorageDir, targetPath);
            String srcFullPath = Path.Combine(fileStorageDir, srcPath);

            String targetFullDir = Path.GetDirectoryName(targetFullPath);
            try
            {
                // The target's parent directory is created first. For example, targetPath
                // "done/x.txt" creates "done", and a bare file name gives ".". File.Move throws
                // IOException if the target exists, and this returns false.
                IsSuccessfullyMoved = CreateStorageDirectory(Path.GetRelativePath(fileStorageDir, targetFullDir));
                if (IsSuccessfullyMoved == true)
                    File.Move(srcFullPath, targetFullPath);

            }
            catch (DirectoryNotFoundException e)
            {
                CommonFileErrorHandler(this.log, targetFullPath, e);
                IsSuccessfullyMoved = false;
            }
            catch (IOException e)
            {
                CommonFileErrorHandler(this.log, targetFullPath, e);
                IsSuccessfullyMoved = false;
            }
            catch (UnauthorizedAccessException e)
            {
                CommonFileErrorHandler(this.log, targetFullPath, e);
                IsSuccessfullyMoved = false;
            }
            catch (ArgumentException e)
            {
                CommonFileErrorHandler(this.log, targetFullPath, e);
                IsSuccessfullyMoved = false;
            }

            return IsSuccessfullyMoved;
         }

        private void CreateStorateDirectories(String fileName)
        {
            // The last segment is the file name. Only the segments before it become directories,
            // built up cumulatively.
            String[] pathParts = String.IsNullOrEmpty(fileName) ? new String[] { } : fileName.Split(new char[] { '/' });
            if (pathParts.Length > 1)
            {
                String dirName = String.Empty;
                for (int i = 0; i < pathParts.Length - 1; i++)
                {
                    dirName += pathParts[i];
                    if (StorageDirectoryExists(dirName) == false
                        && CreateStorageDirectory(dirName) == false)
                        throw new IOException("failed to create storage directory " + dirName);
                    dirName += "/";
                }
            }
        }

        private bool CreateStorageDirectory(String dirName)
        {
            if (isoStore != null)
                return isoStore.CreateStorageDirectory(dirName);

            // CreateDirectory does nothing for an existing directory, so this path always reports
            // true.
            Directory.CreateDirectory(Path.Combine(fileStorageRoot, dirName));
            return true;
        }

        private bool StorageDirectoryExists(String dirName)
        {
            if (isoStore != null)
                return isoStore.StorageFileExists(Path.Combine(fileStorageRoot, dirName));

            return Directory.Exists(Path.Combine(fileStorageRoot, dirName));
        }

        private static void CommonFileErrorHandler(ILogger log, String filePath, Exception e)
        {
            // The full exception, including its stack trace, is written to the log.
            log.LogError(string.Format("Failed ServiceFileStorage operation on file {0}. Details: {1}", filePath, e));
        }

    }
}
