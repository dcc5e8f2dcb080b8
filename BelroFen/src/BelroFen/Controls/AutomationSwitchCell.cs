/*
 * Subclasses the Xamarin.Forms SwitchCell with an empty constructor and no added members.
 */
using BelroFen.Helpers;

namespace BelroFen.Controls
{
    public class AutomationSwitchCell : Xamarin.Forms.SwitchCell
    {
        public AutomationSwitchCell() : base()
        {
        }
    }
}
