/*
 * A plain XLabs hybrid web view subclass whose parameterless constructor adds no behaviour.
 */
using Xamarin.Forms;
using Newtonsoft.Json;
    using BelroFen.Helpers;

namespace BelroFen.Controls
{
    public class DashboardWebView : XLabs.Forms.Controls.HybridWebView
    {
        public DashboardWebView()
        {
            
        }
    }
    
}
