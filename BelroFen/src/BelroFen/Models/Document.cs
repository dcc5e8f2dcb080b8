/*
 * SQLite row keyed by a string Id, holding the SVG markup that a dashboard tile draws when
 * offline.
 */
using SQLite;
using SMFramework.Entities;
namespace BelroFen.Models
{
    public class Document : IEntity
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string svg { get; set; }
        public Document()
        {

        }
    }
}
