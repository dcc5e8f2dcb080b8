/*
 * Picks the app's start page and then leaves the init page. Online, it asks the hierarchy API for
 * the start type and menu visibility and stores both in settings; offline, or when that call
 * fails, it falls back to the stored start type. The chosen type sets the default menu view model
 * before GoToMainPage, reached through the static using of BaseApplicationWithLogin, moves on.
 */
using Homepage = SellaNor.Enums.Homepage;
using SellaNor.WebAPI.Basic.DTOs.Hierarchy;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using Refit;
using SMFramework;
using SMFramework.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using static SMFramework.BaseApplicationWithLogin<BelroFen.ViewModels.LoginVM, BelroFen.ViewModels.RootVM>;

namespace BelroFen.ViewModels
{
    public class InitPageVM : BaseViewModel
    {
        private IAppSettings _appSettings;
        private IHierarchyApi _hierarchyAPI;

        public InitPageVM(IAppSettings appSettings) : base() {

            _appSettings = appSettings;

            Title = "";
          
            // The Refit client is built once from the stored server, port and API path, so this
            // instance does not see later changes to those settings.
            _hierarchyAPI = RestService.For<IHierarchyApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));
            
            // A constructor cannot await, so loading is queued on the main thread instead.
            Device.BeginInvokeOnMainThread(() => 
            {
                LoadInitPage();
            });
        }

        /// <summary>
        /// Async void: no caller observes it, so a failed server call is caught here.
        /// </summary>
        private async void LoadInitPage()
        {
            Homepage.StartType startType = Homepage.StartType.Hierarchy;

            if (await ConnectionManager.OffLineModeAsync())
            {
                startType = (Homepage.StartType)_appSettings.initPageType;
            }
            else
            {
                try
                {
                    DTOInitPageOptions initPageOpts = await _hierarchyAPI.GetInitPageOptions(ApiHelper.GetTokenBearer());
                    startType = initPageOpts.ElementoInicio;
                    _appSettings.MostrarMenu = initPageOpts.MostrarMenu;
                    // Both values are stored so the offline path and a failed call can reuse the
                    // last server answer.
                    _appSettings.initPageType=(int)startType;
                }
                catch (System.Exception)
                {
                    // The server could not be reached or refused the call; the stored start type is used.
                    startType = (Homepage.StartType)_appSettings.initPageType;
                }
            }
            // Any other start type leaves the menu default as it was. ReportsVM reads
            // ChargeDashboardInitPage and sets its permalink flag only when the dashboard is not
            // the start page.
            switch (startType)
            {
                case Homepage.StartType.Dashboard:
                    _appSettings.ChargeDashboardInitPage = true;
                    MenuOptions.SetDefaultVM<DashboardVM>();
                    break;
                case Homepage.StartType.Hierarchy:
                    MenuOptions.SetDefaultVM<HierarchyVM>();
                    break;
                case Homepage.StartType.Notifications:
                    MenuOptions.SetDefaultVM<NotificationsVM>();
                    break;
            }

            if (await ConnectionManager.OffLineModeAsync())
            {
                await Task.Delay(500);//Wait a bit
            }
                
            GoToMainPage();
        }
    }
}
