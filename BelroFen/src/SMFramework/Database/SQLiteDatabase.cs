using System;
using System.IO;
using SQLite;

namespace SMFramework.Database
{
    /// <summary>
    /// Databases are files in the personal folder. sqlite-net keeps one shared connection per
    /// file, so this connection and the repositories' asynchronous ones are the same.
    /// </summary>
    public class SQLiteDatabase : ISQLiteDatabase
    {
        public SQLiteConnection GetConnection(string databaseName)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), databaseName);
            return new SQLiteAsyncConnection(path).GetConnection();
        }
    }
}
