/*
 * A Label whose AutomationId is fixed at construction, so UI automation can locate it.
 */
using Xamarin.Forms;

namespace BelroFen.Controls
{
    internal class LabelAutomationID : Label
    {
        public LabelAutomationID(string automationId)
        {
            AutomationId = automationId;
        }
    }
}
