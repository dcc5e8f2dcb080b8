// Stand-in for SQLiteNetExtensions.Attributes (SQLiteNetExtensions 2.x): the relationship and
// text-blob attributes the models carry. Relationship and blob properties are no columns of their
// own (IgnoreAttribute); a foreign key is an indexed column.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>
    /// A List&lt;Child&gt; property; the children are rows of their own table whose
    /// [ForeignKey(typeof(Parent))] column holds the parent's primary key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; private set; }
    }

    /// <summary>
    /// The property is stored as JSON text in the string property named here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TextBlobAttribute : IgnoreAttribute
    {
        public TextBlobAttribute(string textProperty)
        {
            TextProperty = textProperty;
        }

        public string TextProperty { get; private set; }
    }
}
