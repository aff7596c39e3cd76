using System;

namespace Siemens.eaSieClient
{
    /// <summary>
    /// Wrapper interface for <see cref="System.IO.File"/>, <see cref="System.IO.FileInfo"/>, and <see cref="System.IO.Path"/> methods currently used in eaSieClient.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// Wrapper method for <see cref="Path.Combine"/>.
        /// </summary>
        string CombinePath(params string[] paths);

        /// <summary>
        /// Wrapper method for <see cref="File.Exists"/>.
        /// </summary>
        bool FileExists(string filePath);

        /// <summary>
        /// Wrapper method for <see cref="File.Create"/>.
        /// </summary>
        void CreateFile(string filePath);

        /// <summary>
        /// Hides a file based on its path.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        void HideFile(string filePath);

        /// <summary>
        /// Wrapper method for <see cref="File.Delete"/>.
        /// </summary>
        void DeleteFile(string filePath);

        /// <summary>
        /// Wrapper method for <see cref="File.GetCreationTimeUtc"/>.
        /// </summary>
        DateTime GetFileCreationTime(string filePath);

        /// <summary>
        /// Wrapper method for <see cref="File.GetCreationTimeUtc"/>.
        /// </summary>
        DateTime GetFileLastUpdateTime(string filePath);

        /// <summary>
        /// Wrapper method for <see cref="File.ReadAllBytes"/>.
        /// </summary>
        byte[] ReadAllBytes(string filePath);
    }
}
