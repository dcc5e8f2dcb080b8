/*
 * Operation kinds, where keyboard entry is 0 and combo box is 1.
 */
namespace BelroFen.Models
{
    public enum OperationType
    {
        Keyboard = 0,
        ComboBox = 1
    }
}
