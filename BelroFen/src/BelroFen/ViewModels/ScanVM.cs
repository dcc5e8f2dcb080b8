/*
 * Scan page view model: it stores the injected app settings and sets the localized page title, and
 * defines no other state or behavior.
 */
using Xamarin.Forms;
using SMFramework.ViewModels;
using BelroFen.Resources;
using BelroFen.Services.Settings;

namespace BelroFen.ViewModels
{
    /// <summary>
    /// View model class for scan page
    /// </summary>
    public class ScanVM : BaseViewModel
    {
        #region fields
        
        private IAppSettings _appSettings;

        #endregion

        #region constructor

        public ScanVM(IAppSettings appSettings)
        {
            _appSettings = appSettings;
            Title = AppResources.Scan;
        }
        #endregion

    }
}
