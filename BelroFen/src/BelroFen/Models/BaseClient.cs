/*
 * Base SQLite entity whose only column, Id_Cliente, is the table's primary key.
 */
using SMFramework.Entities;
using SQLite;

namespace BelroFen.Models
{
    public class BaseClient : IEntity
    {
        [PrimaryKey]
        public int Id_Cliente { get; set; }
    }
}
