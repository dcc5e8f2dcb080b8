/*
 * SQLite entity over DTOSeverity that adds Id as its primary key.
 */
using SellaNor.WebAPI.Basic.DTOs.Alarms;
using SMFramework.Entities;
using SQLite;

namespace BelroFen.Models
{
    public class Severity: DTOSeverity, IEntity
    {
        [PrimaryKey]
        public int Id { get; set; }
    }
}
