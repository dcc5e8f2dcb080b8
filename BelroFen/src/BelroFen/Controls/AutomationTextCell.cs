/*
 * Subclasses the Xamarin.Forms TextCell with an empty constructor and no added members.
 */
using BelroFen.Helpers;

namespace BelroFen.Controls
{
    public class AutomationTextCell : Xamarin.Forms.TextCell
    {
        public AutomationTextCell() : base()
        {
        }
    }
}
