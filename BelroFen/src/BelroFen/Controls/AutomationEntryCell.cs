/*
 * Subclasses the Xamarin.Forms EntryCell with an empty constructor and no added members.
 */
using BelroFen.Helpers;

namespace BelroFen.Controls
{
    public class AutomationEntryCell : Xamarin.Forms.EntryCell
    {
        public AutomationEntryCell() : base()
        {
        }
    }
}
