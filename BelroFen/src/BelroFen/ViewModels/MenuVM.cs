/*
 * Builds the side menu from the shared static MenuOptions.OPTIONS dictionary, keyed by view-model
 * type. The constructor sets the dashboard entry's title to the stored user name and the
 * notifications entry's badge count from settings. UpdateMenuTitles reloads the other entries'
 * titles from the resource strings each time it is called. The two static navigation helpers reach
 * the menu through Application.Current.MainPage, so they only work while that page is the
 * master-detail page.
 */
using BelroFen.Helpers;
using SMFramework.ViewModels;
using SMFramework.Views;
using Syncfusion.ListView.XForms;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using BelroFen.Services.Settings;

namespace BelroFen.ViewModels
{
    public class MenuVM : BaseMenuViewModel
    {
        public ICommand GoToSettingsPageCommand { get; private set; }

        /// <summary>
        /// The base gets a list holding the same option objects as the static dictionary, so the
        /// title and count set below on dictionary entries show up in this menu and in any later
        /// menu built from it.
        /// </summary>
        public MenuVM() : base(MenuOptions.OPTIONS.Values.ToList())
        {
            AppSettings appSettings = new AppSettings();
            User = appSettings.Usuario;
            MenuOptions.OPTIONS[typeof(DashboardVM)].Title = appSettings.Usuario;
            MenuOptions.OPTIONS[typeof(NotificationsVM)].NumberOfNotifications = appSettings.NumberOfPendingNotifs;
            GoToSettingsPageCommand = new Command(GoToSettingsPage);
        }

        public static void UpdateMenuTitles()
        {
            MenuOptions.OPTIONS[typeof(SearchVM)].Title = Resources.AppResources.MenuSearch;
            MenuOptions.OPTIONS[typeof(HierarchyVM)].Title = Resources.AppResources.MenuHierarchy;
            MenuOptions.OPTIONS[typeof(NotificationsVM)].Title = Resources.AppResources.MenuNotifications;
            MenuOptions.OPTIONS[typeof(SignalsVM)].Title = Resources.AppResources.Favorites;
            MenuOptions.OPTIONS[typeof(ScanVM)].Title = Resources.AppResources.Scan;
            MenuOptions.OPTIONS[typeof(ExternalSettingsVM)].Title = Resources.AppResources.MenuSettings;
        }

        async void GoToSettingsPage()
        {
            ((BaseMasterDetailPage<MenuVM, Views.MenuView>)(object)Application.Current.MainPage).CloseMenu();
            await Navigator.PushAsync<ExternalSettingsVM>();
        }

        public static void OpenOrCloseMenu()
        {
            ((BaseMasterDetailPage<MenuVM, Views.MenuView>)(object)Application.Current.MainPage).OpenOrCloseMenu();
        }
    }
}
