/*
 * SQLite row keyed by string ID, holding a mark's text, value, range time and time difference.
 */
using System;
using SMFramework.Entities;
using SQLite;

namespace BelroFen.Models
{
    public class MarkItem : IEntity
    {
        public Double DiferenciaTiempo { get; set; }
        [PrimaryKey]
        public string ID { get; set; }
        public Int64 RangeTime { get; set; }
        public String Text { get; set; }
        public Int64 Value { get; set; }
    }
}
