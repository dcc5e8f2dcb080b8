/*
 * Plain name and integer value pair; nothing else in this document references it.
 */
namespace BelroFen.Models
{
    public class DTOInterpolate
    {
        public string name { get; set; }
        public int value { get; set; }
    }
}
