// Stand-in for the read/write extensions of SQLiteNetExtensions 2.x (SQLiteNetExtensions.Extensions)
// and SQLiteNetExtensions-Async (SQLiteNetExtensionsAsync.Extensions), over sqlite-net: an element
// is written and read together with its [OneToMany] children, kept in their own table by their
// [ForeignKey] column, and its [TextBlob] properties as JSON in their text columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Throws as Get does when no row has that key.
        /// </summary>
        public static T GetWithChildren<T>(this SQLiteConnection conn, object primaryKey) where T : new()
        {
            T element = conn.Get<T>(primaryKey);
            // Only [TextBlob] properties and one level of [OneToMany] children are filled here;
            // SQLiteNetExtensions also loads ManyToOne, OneToOne and ManyToMany relations, and its
            // GetWithChildren takes a recursive argument that this stub lacks.
            Relations.Read(conn, element);
            return element;
        }
    }

    public static class WriteOperations
    {
        public static void InsertWithChildren(this SQLiteConnection conn, object element)
        {
            // Unlike the library, which inserts children only on recursive calls, this stub has no
            // recursive argument: children under a CascadeInsert [OneToMany] are inserted on every
            // call, one level deep, and their own relations are not written.
            conn.RunInTransaction(() => Relations.Write(conn, element, false));
        }

        /// <summary>
        /// Replaces the row with the same key and the whole set of its cascaded children.
        /// </summary>
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() => Relations.Write(conn, element, true));
        }
    }

    internal static class Relations
    {
        internal static void Read(SQLiteConnection conn, object element)
        {
            FromBlobs(element);
            object key = conn.GetMapping(element.GetType()).PK.GetValue(element);
            foreach (var rel in OneToMany(element.GetType()))
            {
                TableMapping childMap = conn.GetMapping(rel.ChildType);
                string sql = string.Format("SELECT * FROM \"{0}\" WHERE \"{1}\" = ?", childMap.TableName,
                    childMap.FindColumnWithPropertyName(rel.ForeignKey.Name).Name);
                var children = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(rel.ChildType));
                foreach (object child in conn.Query(childMap, sql, key))
                {
                    FromBlobs(child);
                    children.Add(child);
                }
                rel.Property.SetValue(element, children);
            }
        }

        /// <summary>
        /// Writes [OneToMany] children and [TextBlob] text only; the library's ManyToOne, OneToOne
        /// and ManyToMany relations are not handled.
        /// </summary>
        internal static void Write(SQLiteConnection conn, object element, bool replace)
        {
            ToBlobs(element);
            if (replace)
                conn.InsertOrReplace(element);
            else
                conn.Insert(element);
            object key = conn.GetMapping(element.GetType()).PK.GetValue(element);
            foreach (var rel in OneToMany(element.GetType()))
            {
                var children = rel.Property.GetValue(element) as IEnumerable;
                if ((rel.Cascade & CascadeOperation.CascadeInsert) == 0 || children == null)
                    continue;
                TableMapping childMap = conn.GetMapping(rel.ChildType);
                if (replace)
                {
                    conn.Execute(string.Format("DELETE FROM \"{0}\" WHERE \"{1}\" = ?", childMap.TableName,
                        childMap.FindColumnWithPropertyName(rel.ForeignKey.Name).Name), key);
                }
                foreach (object child in children)
                {
                    rel.ForeignKey.SetValue(child, Convert.ChangeType(key, rel.ForeignKey.PropertyType));
                    ToBlobs(child);
                    // A child that has no key yet gets one from the database.
                    bool newRow = childMap.HasAutoIncPK && Convert.ToInt64(childMap.PK.GetValue(child)) == 0;
                    if (replace && !newRow)
                        conn.InsertOrReplace(child);
                    else
                        conn.Insert(child);
                }
            }
        }

        private static void ToBlobs(object element)
        {
            foreach (var blob in TextBlobs(element.GetType()))
            {
                object value = blob.Item1.GetValue(element);
                blob.Item2.SetValue(element, value == null ? null : JsonConvert.SerializeObject(value));
            }
        }

        private static void FromBlobs(object element)
        {
            foreach (var blob in TextBlobs(element.GetType()))
            {
                var text = (string)blob.Item2.GetValue(element);
                blob.Item1.SetValue(element, text == null ? null : JsonConvert.DeserializeObject(text, blob.Item1.PropertyType));
            }
        }

        private static IEnumerable<Tuple<PropertyInfo, PropertyInfo>> TextBlobs(Type type)
        {
            foreach (PropertyInfo p in type.GetRuntimeProperties())
            {
                var attr = p.GetCustomAttribute<TextBlobAttribute>(true);
                if (attr != null)
                    yield return Tuple.Create(p, type.GetRuntimeProperty(attr.TextProperty));
            }
        }

        private static IEnumerable<Relation> OneToMany(Type type)
        {
            foreach (PropertyInfo p in type.GetRuntimeProperties())
            {
                var attr = p.GetCustomAttribute<OneToManyAttribute>(true);
                if (attr == null)
                    continue;
                Type childType = p.PropertyType.GetGenericArguments().Single();
                PropertyInfo fk = childType.GetRuntimeProperties().Single(c =>
                    c.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == type);
                yield return new Relation { Property = p, ChildType = childType, ForeignKey = fk, Cascade = attr.CascadeOperations };
            }
        }

        private class Relation
        {
            public PropertyInfo Property;
            public Type ChildType;
            public PropertyInfo ForeignKey;
            public CascadeOperation Cascade;
        }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object primaryKey) where T : new()
        {
            return Locked(conn, c => c.GetWithChildren<T>(primaryKey));
        }

        internal static Task<T> Locked<T>(SQLiteAsyncConnection conn, Func<SQLiteConnection, T> work)
        {
            return Task.Run(() =>
            {
                SQLiteConnectionWithLock c = conn.GetConnection();
                using (c.Lock())
                {
                    return work(c);
                }
            });
        }
    }

    public static class WriteOperations
    {
        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection conn, object element)
        {
            return ReadOperations.Locked(conn, c => { c.InsertWithChildren(element); return true; });
        }

        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element)
        {
            return ReadOperations.Locked(conn, c => { c.InsertOrReplaceWithChildren(element); return true; });
        }
    }
}
