using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SMFramework.Database;
using SMFramework.Entities;
using SQLite;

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
            _connection = new SQLiteAsyncConnection(database.GetConnection(databaseName).DatabasePath);
        }

        public Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
        {
            return FirstOrDefaultAsync<T>(predicate);
        }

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
            return _connection.QueryAsync<T>(query, args);
        }

        public TResult ExecuteScalar<TResult>(string query, params object[] args)
        {
            SQLiteConnectionWithLock connection = _connection.GetConnection();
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
                connection.DeleteAll<T>();
            }
        }

        #region Children

        // The models mark their relations with SQLiteNetExtensions' attributes, read here by
        // name: [TextBlob(textProperty)] keeps a list as JSON in the text property, and the rows
        // of a [OneToMany] list point at their parent's key with a [ForeignKey(typeof(parent))]
        // property. Children are stored and read with their parent.

        private static CustomAttributeData FindAttribute(PropertyInfo property, string name)
        {
            return property.CustomAttributes.FirstOrDefault(a => a.AttributeType.Name == name);
        }

        private static PropertyInfo TextProperty(CustomAttributeData textBlob)
        {
            return typeof(T).GetProperty((string)textBlob.ConstructorArguments[0].Value);
        }

        private async Task<(TableMapping map, string foreignKey)> ChildTable(PropertyInfo oneToMany)
        {
            Type childType = oneToMany.PropertyType.GetGenericArguments()[0];
            PropertyInfo foreignKey = childType.GetProperties()
                .First(p => (Type)FindAttribute(p, "ForeignKeyAttribute")?.ConstructorArguments[0].Value == typeof(T));
            TableMapping map = await _connection.GetMappingAsync(childType);
            return (map, map.FindColumnWithPropertyName(foreignKey.Name).Name);
        }

        /// <summary>
        /// Throws when no row has the key.
        /// </summary>
        public async Task<T> GetWithChildrenAsync(object primaryKey)
        {
            T entity = await _connection.GetAsync<T>(primaryKey);
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                CustomAttributeData textBlob = FindAttribute(property, "TextBlobAttribute");
                if (textBlob != null)
                {
                    var text = (string)TextProperty(textBlob).GetValue(entity);
                    property.SetValue(entity, text == null ? null : JsonConvert.DeserializeObject(text, property.PropertyType));
                }
                else if (FindAttribute(property, "OneToManyAttribute") != null)
                {
                    var child = await ChildTable(property);
                    List<object> rows = await _connection.QueryAsync(child.map, $"SELECT * FROM \"{child.map.TableName}\" WHERE \"{child.foreignKey}\" = ?", primaryKey);
                    var children = (IList)Activator.CreateInstance(property.PropertyType);
                    rows.ForEach(row => children.Add(row));
                    property.SetValue(entity, children);
                }
            }
            return entity;
        }

        public Task InsertWithChildrenAsync(T entity)
        {
            return InsertWithChildrenAsync(entity, false);
        }

        /// <summary>
        /// Replaces the row with the same key, and its children with the entity's.
        /// </summary>
        public Task InsertOrReplaceWithChildrenAsync(T entity)
        {
            return InsertWithChildrenAsync(entity, true);
        }

        private async Task InsertWithChildrenAsync(T entity, bool replace)
        {
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                CustomAttributeData textBlob = FindAttribute(property, "TextBlobAttribute");
                if (textBlob != null)
                {
                    object list = property.GetValue(entity);
                    TextProperty(textBlob).SetValue(entity, list == null ? null : JsonConvert.SerializeObject(list));
                }
            }
            if (replace)
            {
                await _connection.InsertOrReplaceAsync(entity);
            }
            else
            {
                await _connection.InsertAsync(entity);
            }

            object key = (await _connection.GetMappingAsync<T>()).PK.GetValue(entity);
            foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => FindAttribute(p, "OneToManyAttribute") != null))
            {
                var child = await ChildTable(property);
                if (replace)
                {
                    await _connection.ExecuteAsync($"DELETE FROM \"{child.map.TableName}\" WHERE \"{child.foreignKey}\" = ?", key);
                }
                foreach (object row in (IEnumerable)property.GetValue(entity) ?? new object[0])
                {
                    child.map.FindColumn(child.foreignKey).SetValue(row, key);
                    await _connection.InsertAsync(row);
                }
            }
        }

        #endregion
    }
}
