/*
 * Parameter kinds, where a literal value is 0 and a tag is 1.
 */
namespace BelroFen.Models
{
    public enum ParameterType
    {
        Literal = 0,
        Tag = 1
    }
}
