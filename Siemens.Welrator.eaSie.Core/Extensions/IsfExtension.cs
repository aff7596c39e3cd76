using System;
using System.Reflection;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Extensions.Logging;



namespace Siemens.Welrator.eaSie.Core.Extensions
{
    /// <summary>
    /// Extension library to IsolatedStorageFile (ISF).
    /// </summary>
    /// <remarks>
    /// IsoStorageFile Class.
    /// https://msdn.microsoft.com/en-us/library/system.io.isolatedstorage.isolatedstoragefile(v=vs.110).aspx
    /// </remarks>
    public static class IsfExtension
    {
        // hack to get access to the hidden property.        
        private static PropertyInfo s_rootDirectoryProperty;
        static IsfExtension()
        {
            // RootDirectory is a non-public instance property reached through reflection. If the
            // runtime lacks it, this field is null and GetUserRootDirectory throws
            // NullReferenceException.
            s_rootDirectoryProperty = (typeof(IsolatedStorageFile)
                .GetProperty("RootDirectory",
                    BindingFlags.NonPublic | BindingFlags.Instance));
        }

        /// <summary>
        /// Gets the user root directory - misleading as the root directory below "AppFiles".
        /// </summary>
        /// <returns>The user root directory.</returns>
        /// <param name="isf">Isf.</param>
        /// <seealso cref="GetIdentityRootDirectory"/>
        public static String GetUserRootDirectory(this IsolatedStorageFile isf)
        {
            return (String)s_rootDirectoryProperty.GetValue(isf);
        }

        /// <summary>
        /// Gets the identity root directory - current Windows identity for the current applicationSetting.
        /// </summary>
        /// <returns>The identity storage root.</returns>
        /// <param name="isf">Isf.</param>
        public static String GetIdentityRootDirectory(this IsolatedStorageFile isf)
        {
            // remove the last directory separtor to properly cut off the AppFile sub directory      
            return Path.GetDirectoryName(GetUserRootDirectory(isf).TrimEnd(Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Wipes the store.
        /// </summary>
        /// <param name="isf">Isf.</param>
        /// <param name="log">Log.</param>
        public static void WipeStore(this IsolatedStorageFile isf, ILogger log)
        {
            try
            {
                // Example: root ".../X/AppFiles/" is trimmed to ".../X/AppFiles", and
                // GetDirectoryName gives ".../X". The whole identity directory is deleted, not
                // only this application's files.
                String rootPath = isf.GetIdentityRootDirectory();
                if (Directory.Exists(rootPath))
                    Directory.Delete(rootPath, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only IO and access errors are logged. Any other exception, for example from the
                // reflection lookup, propagates.
                log.LogError("Failed to wipe isolated storage: " + ex.Message);
            }
        }
    }
}
