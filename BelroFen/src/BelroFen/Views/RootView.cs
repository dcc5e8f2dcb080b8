/*
 * Hosts the master-detail root with the menu, showing the menu toolbar button according to the
 * MostrarMenu setting. Before navigating, it clears previously selected alarm signals and sets
 * one-shot settings flags by target view-model type. Base navigation is skipped only when the
 * option is already selected and is the Hierarchy, Scan or Settings item; the flags are still set
 * in that case.
 */
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using SMFramework.ViewModels;
using SMFramework.Views;
using Xamarin.Forms;
using SMFramework.Styles;

namespace BelroFen.Views
{
    //Root MasterDetailPage
    public class RootView : BaseMasterDetailPage<MenuVM, MenuView>
    {
        public RootView() : base(Colors.MainColor, Color.White)
        {
            NavigationPage.SetBackButtonTitle(this, "prue");
        }

        public override bool ShouldShowToolbarButton()
        {
            // A fresh AppSettings is read on each call, so the button follows the current setting
            // value.
            IAppSettings iAppSettings = new AppSettings();
            return iAppSettings.MostrarMenu;
        }

        public override void NavigateTo(MenuOptionItem option)
        {
            var _settings = new AppSettings();
            //We make sure that it is established to load hierarchy from the root the next time it is opened.
            if (SearchVM.SignalsPreviouslySelectedAlarms != null)
            {
                SearchVM.SignalsPreviouslySelectedAlarms.Clear();
            }
            if (option != null)
            {
                // This method only ever sets flags to true; none of them is reset here.
                if (option.TargetTipe != typeof(HierarchyVM))
                {
                    _settings.LoadRootHierarchy = true;
                }

                // At most one of these three load flags is raised per call, chosen by the target
                // type.
                if (option.TargetTipe == typeof(SignalsVM))
                {
                    _settings.ChargeFavorites = true;
                }
                else if (option.TargetTipe == typeof(DashboardVM))
                {
                    _settings.ChargeDashboardInitPage = true;
                }
                else if (option.TargetTipe == typeof(AlarmsVM))
                {
                    _settings.ChargeAlarmsFromMenu = true;
                }
            }

            if (option != null)
            {
                // && binds tighter than ||. Example: tapping Settings while it is already selected
                // skips navigation, but tapping an already-selected Dashboard item navigates
                // again.
                if (!option.IsSelected || !option.Title.Equals(BelroFen.Resources.AppResources.MenuHierarchy) && !option.Title.Equals(BelroFen.Resources.AppResources.Scan) && !option.Title.Equals(BelroFen.Resources.AppResources.MenuSettings))
                {
                    base.NavigateTo(option);
                }
            }
        }
    }
}
