/*
 * Runs one model's queries and writes through a sqlite-net asynchronous connection on the file
 * that ISQLiteDatabase gives for the name. Most members forward to that connection; ExecuteScalar
 * and DeleteRecords take its synchronous connection under the lock and block the caller. The
 * children members use SQLiteNetExtensions to read and write a row with its related rows.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SMFramework.Database;
using SMFramework.Entities;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;

namespace SMFramework.Repositories
{
    /// <summary>
    /// The rows of one model, on the database's shared sqlite-net connection.
    /// </summary>
    public abstract class BaseRepository<T> : IRepository<T> where T : class, IEntity, new()
    {
        private readonly SQLiteAsyncConnection _connection;

        protected BaseRepository(ISQLiteDatabase database, string databaseName)
        {
            // Only the file path is taken from the database's connection; the asynchronous
            // connection is opened on that path.
            _connection = new SQLiteAsyncConnection(database.GetConnection(databaseName).DatabasePath);
        }

        public Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
        {
            // Same as the generic overload with TEntity set to T.
            return FirstOrDefaultAsync<T>(predicate);
        }

        /// <summary>
        /// Can query any mapped table in the same file, not only T's.
        /// </summary>
        public Task<TEntity> FirstOrDefaultAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class, new()
        {
            return _connection.Table<TEntity>().Where(predicate).FirstOrDefaultAsync();
        }

        public Task<List<T>> WhereAsync(Expression<Func<T, bool>> predicate)
        {
            return _connection.Table<T>().Where(predicate).ToListAsync();
        }

        public Task<List<T>> GetAllAsync()
        {
            return _connection.Table<T>().ToListAsync();
        }

        public Task<T> FindAsync(object primaryKey)
        {
            return _connection.FindAsync<T>(primaryKey);
        }

        public Task<List<T>> Query(string query, params object[] args)
        {
            // Result columns fill T's properties by name; args fill the ? placeholders in order.
            return _connection.QueryAsync<T>(query, args);
        }

        public TResult ExecuteScalar<TResult>(string query, params object[] args)
        {
            SQLiteConnectionWithLock connection = _connection.GetConnection();
            // The lock keeps the shared connection from other calls meanwhile; the using frees it
            // even if the query throws.
            using (connection.Lock())
            {
                return connection.ExecuteScalar<TResult>(query, args);
            }
        }

        public Task InsertAsync(T entity)
        {
            return _connection.InsertAsync(entity);
        }

        public Task InsertAsync(IEnumerable<T> entities)
        {
            // sqlite-net inserts the whole sequence in one transaction by default.
            return _connection.InsertAllAsync(entities);
        }

        public Task UpdateAsync(T entity)
        {
            return _connection.UpdateAsync(entity);
        }

        public void DeleteRecords()
        {
            SQLiteConnectionWithLock connection = _connection.GetConnection();
            using (connection.Lock())
            {
                // Removes all rows of T's table but keeps the table.
                connection.DeleteAll<T>();
            }
        }

        #region Children

        // The models mark their relations with SQLiteNetExtensions' attributes; its extensions
        // store and read the children with their parent.

        /// <summary>
        /// Throws when no row has the key.
        /// </summary>
        public Task<T> GetWithChildrenAsync(object primaryKey)
        {
            return _connection.GetWithChildrenAsync<T>(primaryKey);
        }

        public Task InsertWithChildrenAsync(T entity)
        {
            return _connection.InsertWithChildrenAsync(entity);
        }

        /// <summary>
        /// Replaces the row with the same key, and its children with the entity's.
        /// </summary>
        public Task InsertOrReplaceWithChildrenAsync(T entity)
        {
            return _connection.InsertOrReplaceWithChildrenAsync(entity);
        }

        #endregion
    }
}
