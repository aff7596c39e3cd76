using System;
using System.IO;
using SQLite;
using eaSieAppPlatforms.Interfaces;
using Environment = System.Environment;

namespace eaSie.Droid
{
    /// <summary>
    /// This class provides the android related database connection
    /// </summary>
    public class DatabaseConnectionAndroid : IDatabaseConnection
    {
        /// <summary>
        /// Provides a platform specific database connection
        /// </summary>
        /// <returns><see cref="SQLiteConnection" />The SQLite database connection</returns>
        public SQLiteConnection DbConnection()
        {
            // On Android, MyDocuments maps to the app's private files directory, so the database
            // stays in app storage.
            var dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "eaSieDb.db3");
            // Each call opens a new connection, which the caller owns and must close.
            return new SQLiteConnection(dbPath);
        }
    }
}
