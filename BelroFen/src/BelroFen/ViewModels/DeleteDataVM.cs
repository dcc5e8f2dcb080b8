/*
 * Keeps an injected settings service for later use and calls an initialization step from the
 * constructor. That step has an empty body, so building the view model does no work beyond storing
 * the settings.
 */
#region Using

using BelroFen.Helpers;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using Xamarin.Forms;
using SMFramework.ViewModels;

#endregion

namespace BelroFen.ViewModels
{
    public class DeleteDataVM : BaseViewModel
    {
        private readonly IAppSettings _appSettings;
        public DeleteDataVM(IAppSettings appSettings)
        {
            _appSettings = appSettings;

            InitializeSettings();
        }

        private void InitializeSettings()
        {

        }
    }
}
