/*
 * SQLite row holding one extra name/value field, with an auto-incremented key and a foreign key to
 * Signal.
 */
using SMFramework.Entities;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace BelroFen.Models
{
    public class PuntoCampoExtra : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Id_PuntoCampo { get; set; }
        public string Nombre { get; set; }
        public string Valor { get; set; }

        [ForeignKey(typeof(Signal))]
        public int SignalId { get; set; }
    }
}
