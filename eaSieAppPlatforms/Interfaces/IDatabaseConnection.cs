/*
 * Hands out a SQLite connection to the app's local database.
 */
using SQLite;

namespace eaSieAppPlatforms.Interfaces
{
    public interface IDatabaseConnection
    {
        SQLiteConnection DbConnection();
    }
}
