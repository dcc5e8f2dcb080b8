/*
 * Lets a list item carry whether it is currently selected.
 */
namespace SMFramework.Interfaces
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
