/*
 * Subclasses the Syncfusion autocomplete control without adding any behaviour of its own.
 */
using Syncfusion.SfAutoComplete.XForms;

namespace BelroFen.Controls
{
    public class AutoCompleteRounded : SfAutoComplete
    {
        public AutoCompleteRounded() : base()
        {
        }
    }
}
