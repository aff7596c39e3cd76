/*
 * Keeps two hidden marker files under the local application data folder and uses their file times
 * to validate a date. Construction creates both files if they are missing, then starts a 60-second
 * one-shot timer. The timer recreates the second file, which refreshes its last-write time, and
 * then re-arms itself. CheckValidDate compares those file times with the current UTC time and the
 * supplied date.
 */
using System;
using System.IO;
using System.Threading;
using Siemens.eaSieClient.Interfaces;

namespace Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker
{
    public class HiddenConsistencyCheck : IDisposable
    {
        private string? hiddenFilePath;
        private const string initialFileName = "eaSie_Init";
        private const string dateFilenName = "eaSie_Demo";
        private readonly IFileManager fileManager;
        private Timer? timTimeCheck;

        private const int ScalerForSecond = 1000; //will be miliseconds
        private const int Cycle = 60; //will be the time interval for checking
        /// <summary>
        /// Suffix appended to both file names, set only from a non-blank constructor name, so
        /// differently named instances track separate files.
        /// </summary>
        private readonly string additionalFileName = string.Empty;
        // Protected implementation of Dispose pattern.
        private bool disposedValue;

        public HiddenConsistencyCheck()
        {
            fileManager = new FileManager();
            InitialStart();
        }

        public HiddenConsistencyCheck(string name, IFileManager fileManager)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                additionalFileName = name;
            }

            this.fileManager = fileManager;

            InitialStart();
        }

        private void InitialStart()
        {
            // Both files live in a fixed two-level subfolder beneath the current user's local
            // application data folder.
            hiddenFilePath = fileManager.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Siemens", "eaSie");

            // The first file is created only when it is absent, so its creation time keeps
            // recording the first run across later starts.
            if (!fileManager.FileExists(fileManager.CombinePath(hiddenFilePath, initialFileName + additionalFileName)))
            {
                // Creation or hiding failures are swallowed, so construction still completes and
                // the timer still starts.
                try
                {
                    var filePath = fileManager.CombinePath(hiddenFilePath, initialFileName + additionalFileName);
                    fileManager.CreateFile(filePath);
                    fileManager.HideFile(filePath);
                }
                catch (Exception ex) when (
                ex is ArgumentException or ArgumentNullException or UnauthorizedAccessException or PathTooLongException or IOException or DirectoryNotFoundException or NotSupportedException or FileNotFoundException)
                {
                    // Internal exception <- Not necessary to repeat this.
                }
            }

            if (!fileManager.FileExists(fileManager.CombinePath(hiddenFilePath, dateFilenName + additionalFileName)))
            {
                try
                {
                    var filePath = fileManager.CombinePath(hiddenFilePath, dateFilenName + additionalFileName);
                    fileManager.CreateFile(filePath);
                    fileManager.HideFile(filePath);
                }
                catch (Exception ex) when (
                ex is ArgumentException or ArgumentNullException or UnauthorizedAccessException or PathTooLongException or IOException or DirectoryNotFoundException or NotSupportedException or FileNotFoundException)
                {
                    // Internal exception <- Not necessary to repeat this.
                }
            }

            // A period of 0 makes this a one-shot timer, and CyclicTimerExpired creates the next
            // one.
            timTimeCheck = new Timer(CyclicTimerExpired, this, Cycle * ScalerForSecond, 0);
        }

        private void CyclicTimerExpired(object? sender)
        {
            var filePath = fileManager.CombinePath(hiddenFilePath!, dateFilenName + additionalFileName);

            // If the file is missing, nothing is recreated and no new timer is armed, so the
            // refresh cycle stops.
            if (sender is not null && fileManager.FileExists(filePath))
            {
                // The finally block re-arms the timer even when the catch returns, so one failed
                // refresh does not end the cycle.
                try
                {
                    // Deleting and recreating the file gives it a fresh last-write time for
                    // CheckValidDate to compare against.
                    fileManager.DeleteFile(filePath);
                    fileManager.CreateFile(filePath);
                    fileManager.HideFile(filePath);
                }
                catch (Exception ex) when (
                ex is ArgumentException or ArgumentNullException or UnauthorizedAccessException or
                       PathTooLongException or IOException or DirectoryNotFoundException or NotSupportedException or
                       FileNotFoundException or System.Security.SecurityException)
                {
                    // Internal exception <- Not necessary to repeat this
                    return;
                }
                finally
                {
                    //Recalc Timer for restart the next Timeperiod
                    timTimeCheck = new Timer(CyclicTimerExpired, this, Cycle * ScalerForSecond, 0);
                }
            }
        }

        /// <summary>
        /// Returns true only when all of these hold: the first file was created in the past, the
        /// second file was last written at or after that creation and before now, and the supplied
        /// date is earlier than that last write.
        /// </summary>
        public bool CheckValidDate(DateTime registryDate)
        {
            var isValid = false;

            var fileCreationTime = fileManager.GetFileCreationTime(fileManager.CombinePath(hiddenFilePath!, initialFileName + additionalFileName));
            var fileLastUpdateTime = fileManager.GetFileLastUpdateTime(fileManager.CombinePath(hiddenFilePath!, dateFilenName + additionalFileName));

            // Example: a creation two days ago, a last write one minute ago and a date one day ago
            // give true, while a date after the last write gives false. The file-time round trip
            // converts a Local-kind date to UTC before it is compared.
            if ((fileCreationTime < DateTime.UtcNow) &&
                (fileLastUpdateTime >= fileCreationTime) &&
                (fileLastUpdateTime < DateTime.UtcNow) &&
                (DateTime.FromFileTimeUtc(registryDate.ToFileTimeUtc()) < fileLastUpdateTime))
            {
                isValid = true;
            }

            return isValid;
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    timTimeCheck?.Dispose();
                }

                disposedValue = true;
            }
        }

         ~HiddenConsistencyCheck() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false); 
         }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
