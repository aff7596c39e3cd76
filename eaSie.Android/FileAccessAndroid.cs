/*
 * Android file access: saves bytes under the app's external Downloads folder and reads embedded
 * resources from the assembly that contains App.
 */
using Android.App;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using briteTor;
using Xamarin.Forms;
using AndroidX.Core.Content;
using Android.Content.PM;

namespace eaSie.Droid
{
    class FileAccessAndroid : FileAccessMob
    {
        public override async Task<string> SaveAsync(byte[] bytes, string fileName)
        {
            // A null payload and a missing storage-write permission both return an empty string
            // instead of throwing; an empty file name throws.
            if (bytes == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (ContextCompat.CheckSelfPermission(MainActivity.Instance, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                return string.Empty;
            }

            // The target folder is the app-specific Downloads folder plus the documents subfolder,
            // passed to the shared StoreFile.
            return await base.StoreFile(bytes, fileName, GetDownloadPath(this.EaSieDocumentsSubDir)).ConfigureAwait(false);
        }


        public override Stream GetResourceStream(string resourceName)
        {
            return typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(resourceName);
        }

        public override string GetDownloadPath(string subDir)
        {
            // Null when external storage is unavailable, and then returned as is; the subfolder is
            // appended only when both parts are non-empty, e.g. base path B and subfolder "x" give
            // B/x.
            var externalStorageDirectory = global::Android.App.Application.Context.GetExternalFilesDir(global::Android.OS.Environment.DirectoryDownloads)?.AbsolutePath;
            if (!string.IsNullOrEmpty(externalStorageDirectory) && !string.IsNullOrEmpty(subDir))
            {
                externalStorageDirectory = Path.Combine(externalStorageDirectory, subDir);
            }
            return externalStorageDirectory;
        }
    }
}
