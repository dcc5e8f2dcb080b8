/*
 * Extends the Id/Name pair with a type id and a Leaf flag that defaults to true.
 */
namespace BelroFen.Models
{
    public class DocumentInfo : IDAndName
    {
        public int TypeId { get; set; }

        public bool Leaf { get; set; } = true;
    }
}
