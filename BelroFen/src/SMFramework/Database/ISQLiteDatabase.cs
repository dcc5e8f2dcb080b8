using SQLite;

namespace SMFramework.Database
{
    public interface ISQLiteDatabase
    {
        /// <summary>
        /// The connection to the database of that name, the same one on every call.
        /// </summary>
        SQLiteConnection GetConnection(string databaseName);
    }
}
