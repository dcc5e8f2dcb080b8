/*
 * UI tests of the running app, built on the TestApp base, whose members set up the app and server:
 * signing in, opening menu pages, walking the visual tree and polling. Until is handed a function
 * that returns null until the awaited page, dialog, toast or value appears, and it returns that
 * object. Toasts are captured from the UserDialogs collection into a list kept per test instance.
 * Local data is checked by counting rows straight from the SQLite database the app uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Autofac;
using ActivityThread = Android.App.ActivityThread;
using BelroFen.Controls;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    // The session's shell (menu, logout, offline bar, back), the settings page and the local
    // data, in the app started by the launcher against the server stand-in.
    public class SessionTests : TestApp
    {
        /// <summary>
        /// The handler below adds to this list and Toasted reads it, both under the list's lock, as
        /// the collection event and the polling are not taken to share a thread.
        /// </summary>
        readonly List<string> toasts = new List<string>();

        public SessionTests()
        {
            UserDialogs.Instance.Toasts.CollectionChanged += (s, e) =>
            {
                lock (toasts)
                {
                    // NewItems is null for removals or resets; the empty array then adds nothing.
                    toasts.AddRange(e.NewItems?.OfType<Toast>().Select(t => t.Message) ?? new string[0]);
                }
            };
        }

        /// <summary>
        /// Completes once a toast with exactly this text has been recorded, even if it appeared
        /// before the call.
        /// </summary>
        Task<string> Toasted(string message) => Until(() => { lock (toasts) return toasts.FirstOrDefault(t => t == message); });

        /// <summary>
        /// The table name is joined into the SQL text, so callers pass only the fixed table names
        /// used in these tests.
        /// </summary>
        static int Rows(string table) =>
            Bootstrapper.Container.Resolve<ISQLiteDatabase>().GetConnection(AppResources.DatabaseName).ExecuteScalar<int>("SELECT COUNT(*) FROM " + table);

        // The cells of a settings page's table, in screen order.
        static IEnumerable<Cell> Cells(Page page) => Tree(page).OfType<TableView>().Single().Root.SelectMany(s => s);

        [Fact]
        public async Task ForTheViewerTheMenuIsOffAndTheHomePageOffersLogout()
        {
            // For the viewer role the home page is the dashboard carrying a logout item, and the
            // side menu can be neither swiped open nor opened by its button.
            var root = await LoggedIn("viewer");

            await Until(() => (root.Detail as NavigationPage)?.CurrentPage is DashboardView page
                && page.ToolbarItems.Any(i => i.Text == AppResources.MenuLogout) ? page : null);
            Assert.False(root.IsGestureEnabled);
            Assert.False(root.ShouldShowToolbarButton());
        }

        [Fact]
        public async Task LoggingOutFromSettingsDeletesTheTokenAndLocalDataAndShowsTheLogin()
        {
            var root = await SignedIn();
            await Favorites(root);
            // Favorites must have filled these tables first; otherwise the zeros asserted at the
            // end would prove nothing.
            Assert.NotEqual(0, Rows("DTODashboardTransition"));
            Assert.NotEqual(0, Rows("Signal"));
            var settings = await Open<ExternalSettingsView>(root, typeof(ExternalSettingsVM));
            // The dialogs already showing are noted, so that the confirmation found next is the
            // one logout opened.
            var before = UserDialogs.Instance.Dialogs.ToList();

            // Activating the toolbar item does what a tap would.
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)settings.ToolbarItems.Single(i => i.AutomationId == "logoutBTN")).Activate());
            var confirm = await Until(() => UserDialogs.Instance.Dialogs.Except(before).FirstOrDefault());
            await Device.InvokeOnMainThreadAsync(() => confirm.Answer(true));

            await Until(() => (Application.Current.MainPage as NavigationPage)?.CurrentPage as LoginView);
            // A fresh AppSettings reads what was stored, so the empty token shows the deletion was
            // persisted.
            Assert.Empty(new AppSettings().Token);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Rows("Signal"), Rows("Hierarchy"), Rows("DTODashboardTransition") });
        }

        [Fact]
        public async Task WithTheServerStoppedTheFavoritesShowTheOfflineBarAndTheStoredSignals()
        {
            var root = await SignedIn();
            await Favorites(root);
            // The server is stopped only after the favourites have been loaded and stored locally.
            await server.StopAsync();

            var page = await Open<SignalsView>(root, typeof(SignalsVM));

            var vm = await Until(() => page.BindingContext is SignalsVM signals && signals.NetworkStatusOffline ? signals : null);
            Assert.True(page.networkStatusWrapper.IsVisible);
            // Offline, the list shows the two signals taken from local storage.
            Assert.Equal(2, (await Until(() => vm.Signals.Count == 2 ? vm.Signals : null)).Count);
        }

        [Fact]
        public async Task OfflineAStoredValueStaysWithItsSignalAfterOneThatWasNotStored()
        {
            var root = await SignedIn();
            await Favorites(root);
            // Only FT-101's stored value is deleted, so one signal comes back offline without a
            // value and the other with one.
            Bootstrapper.Container.Resolve<ISQLiteDatabase>().GetConnection(AppResources.DatabaseName).Execute("DELETE FROM RealTimeValue WHERE TAG = ?", "FT-101");
            await server.StopAsync();

            var page = await Open<SignalsView>(root, typeof(SignalsVM));

            var vm = await Until(() => page.BindingContext is SignalsVM signals && signals.NetworkStatusOffline && !signals.IsRunningActivity && signals.Signals.Count > 0 ? signals : null);
            // The signals keep their order, and only the second shows a real-time value.
            Assert.Equal(new[] { "FT-101", "LT-104" }, vm.Signals.Select(s => s.signal.PID));
            Assert.Equal(new[] { false, true }, vm.Signals.Select(s => s.IsVisibleRealTime));
            // LT-104's value stays with LT-104 and is not moved onto the signal before it.
            Assert.Equal("LT-104", vm.Signals[1].realTimeValue.TAG);
        }

        [Fact]
        public async Task SettingsSaveThePreferencesButRejectANegativeRefresh()
        {
            var root = await SignedIn();
            var settings = await Open<ExternalSettingsView>(root, typeof(ExternalSettingsVM));
            var cells = Cells(settings).ToList();
            var seconds = cells.OfType<EntryCell>().Single(c => c.Label == AppResources.RealTimeRechargeParameter);
            var days = cells.OfType<EntryCell>().Single(c => c.Label == AppResources.NumDaysLastNotifications);

            await Device.InvokeOnMainThreadAsync(() =>
            {
                cells.OfType<SwitchCell>().Single(c => c.Text == AppResources.DescriptionInsteadOfTag).On = true;
                days.Text = "5";
                seconds.Text = "20";
                // The negative entry is rejected with a toast, and the field returns to the last
                // accepted value, 20.
                seconds.Text = "-5";
            });
            await Toasted(AppResources.RealTimeParameterLessThanZero);
            Assert.Equal("20", seconds.Text);
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)settings.ToolbarItems.Single(i => i.AutomationId == "saveBTN")).Activate());

            await Toasted(AppResources.CorrectSave);
            var saved = new AppSettings();
            Assert.Equal((true, 5, 20), (saved.DescriptionInsteadOfTag, saved.NumDaysLastNotifications, saved.RechargingSecondsRealTime));
        }

        [Fact]
        public async Task DeletingSignalsDocumentsAndAlarmsEmptiesTheirTablesAndTheHierarchyLeftWithout()
        {
            var root = await SignedIn();
            await Favorites(root);
            var settings = await Open<ExternalSettingsView>(root, typeof(ExternalSettingsVM));
            // The page's only arrow cell opens the delete-data page.
            await Device.InvokeOnMainThreadAsync(() => Cells(settings).OfType<AutomationArrowCell>().Single().Command.Execute(null));
            var delete = await Until(() => (root.Detail as NavigationPage)?.CurrentPage as DeleteDataView);

            await Device.InvokeOnMainThreadAsync(() =>
            {
                // Rows are found by their label text, so the selections below do not depend on
                // screen order.
                var rows = Cells(delete).Select(c => Tree(((ViewCell)c).View).OfType<Label>().First().Text).ToList();
                var model = ((ITableViewController)Tree(delete).OfType<TableView>().Single()).Model;
                model.RowSelected(0, rows.IndexOf(AppResources.MenuSignals));
                model.RowSelected(0, rows.IndexOf(AppResources.Documents));
                model.RowSelected(0, rows.IndexOf(AppResources.Alarms));
                Tree(delete).OfType<Button>().Single().SendClicked();
            });

            await Toasted(AppResources.DeleteDataSuccess);
            // The hierarchy table is emptied along with the data the user chose.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, new[] { "Signal", "RealTimeValue", "ElementoDashboard", "DTODashboardTransition", "Alarm", "Hierarchy" }.Select(Rows));
        }

        [Fact]
        public async Task DenyingTheCameraOnTheScanPageGoesBackHome()
        {
            var root = await SignedIn();
            // Alerts already showing are noted, so the permission prompt found next is the new
            // one.
            var before = Android.App.AlertDialog.Showing;

            await Open<ScanView>(root, typeof(ScanVM));
            var ask = await Until(() => Android.App.AlertDialog.Showing.Except(before).FirstOrDefault());
            await Device.InvokeOnMainThreadAsync(() => ask.Answer("Deny"));

            await Toasted(AppResources.ShouldGrantCameraPermission);
            await Until(() => (root.Detail as NavigationPage)?.CurrentPage as DashboardView);
        }

        [Fact]
        public async Task BackOnTheHomePageMinimizesTheAppAndOnScanGoesToTheMainPage()
        {
            var root = await SignedIn();
            await Open<ScanView>(root, typeof(ScanVM));

            // Back on the scan page returns to the main page's dashboard without leaving the app.
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            await Until(() => ((Application.Current.MainPage as RootView)?.Detail as NavigationPage)?.CurrentPage as DashboardView);
            Assert.False(ActivityThread.InBackground);

            // Back on the home page sends the app to the background.
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            await Until(() => ActivityThread.InBackground ? root : null);
        }

        // The server's log as its console shows it.
        sealed class ServerLog : ILoggerProvider, ILogger
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            public ILogger CreateLogger(string category) => this;

            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel level) => true;

            public void Log<TState>(LogLevel level, EventId id, TState state, Exception ex, Func<TState, Exception, string> format) => Lines.Enqueue(format(state, ex));

            public void Dispose()
            {
            }
        }

        [Fact]
        public async Task OnWiFiTheAppShipsItsLogToTheServer()
        {
            var log = new ServerLog();
            // The provider is added before sign-in, so the lines the app's log produces are
            // caught.
            server.Services.GetRequiredService<ILoggerFactory>().AddProvider(log);

            await SignedIn();

            // Waits for the server to log a line carrying the app's main activity log.
            await Until(() => log.Lines.FirstOrDefault(l => l.StartsWith("app log (demo): MAIN-ACTIVITY")));
        }
    }
}
