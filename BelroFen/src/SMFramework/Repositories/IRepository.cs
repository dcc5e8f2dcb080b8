using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SMFramework.Entities;

namespace SMFramework.Repositories
{
    /// <summary>
    /// The stored rows of one model. The WithChildren operations also store and read the model's
    /// related rows and text-blob lists.
    /// </summary>
    public interface IRepository<T> where T : class, IEntity, new()
    {
        /// <summary>
        /// Null when no row matches.
        /// </summary>
        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);

        Task<TEntity> FirstOrDefaultAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class, new();

        Task<List<T>> WhereAsync(Expression<Func<T, bool>> predicate);

        Task<List<T>> GetAllAsync();

        /// <summary>
        /// Null when no row has the key.
        /// </summary>
        Task<T> FindAsync(object primaryKey);

        Task<List<T>> Query(string query, params object[] args);

        TResult ExecuteScalar<TResult>(string query, params object[] args);

        Task InsertAsync(T entity);

        Task InsertAsync(IEnumerable<T> entities);

        Task UpdateAsync(T entity);

        /// <summary>
        /// Deletes every row of the table.
        /// </summary>
        void DeleteRecords();

        Task<T> GetWithChildrenAsync(object primaryKey);

        Task InsertWithChildrenAsync(T entity);

        Task InsertOrReplaceWithChildrenAsync(T entity);
    }
}
