using System;
using System.IO;

using Siemens.eaSieClient.Interfaces;

namespace Siemens.eaSieClient
{
    /// <summary>
    /// Provides file management functionalities, such as file existence checks, file creation and deletion.
    /// </summary>
    public class FileManager : IFileManager
    {
        /// <summary>
        /// Combines an array of string into a path.
        /// </summary>
        /// <param name="paths">Paths to combine.</param>
        /// <returns>A combined string from one or more strings.</returns>
        public string CombinePath(params string[] paths)
        {
            // A rooted later segment discards the earlier ones, e.g. ("a", "C:\b") gives "C:\b". A
            // null element throws.
            return Path.Combine(paths);
        }

        /// <summary>
        /// Determines whether a file exists.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns><see langword="true" /> if the caller has the required permissions and path contains the name of 
        /// an existing file; otherwise, <see langword="false" />. This method also returns <see langword="false" /> 
        /// if <paramref name="filePath" /> is <see langword="null" />, an invalid path, or a zero-length string. If 
        /// the caller does not have sufficient permissions to read the specified file, no exception 
        /// is thrown and the method returns <see langword="false" />.</returns>
        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Creates a new file, overwriting an existing one if it exists.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void CreateFile(string filePath)
        {
            // Truncates an existing file to zero length. Close releases the handle so a following
            // HideFile or DeleteFile does not hit a sharing violation.
            File.Create(filePath).Close();
        }

        /// <summary>
        /// Hides a specific file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void HideFile(string filePath)
        {
            // Replaces all attributes with Hidden alone, so ReadOnly or Archive flags are cleared.
            File.SetAttributes(filePath, FileAttributes.Hidden);
        }

        /// <summary>
        /// Deletes a specific file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void DeleteFile(string filePath)
        {
            // No exception is thrown when the file is already absent, but a missing directory
            // still throws.
            File.Delete(filePath);
        }

        /// <summary>
        /// Gets the creation time of a specific file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The creation time of a specific file.</returns>
        public DateTime GetFileCreationTime(string filePath)
        {
            // For a missing file this returns 1601-01-01 UTC instead of throwing, which callers
            // comparing dates must allow for.
            return File.GetCreationTimeUtc(filePath);
        }

        /// <summary>
        /// Gets the last update time of a specific file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The last modified time of a specific file.</returns>
        public DateTime GetFileLastUpdateTime(string filePath)
        {
            // Same 1601-01-01 UTC result for a missing file. UTC keeps comparisons free of time
            // zone shifts.
            return File.GetLastWriteTimeUtc(filePath);
        }

        /// <summary>
        /// Reads the contents of a file and returns it´s contets
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>All bytes from a file.</returns>
        public byte[] ReadAllBytes(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }
    }
}
