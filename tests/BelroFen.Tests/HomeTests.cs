/*
 * Drives the signed-in app through its views on the main thread and asserts what they show. The
 * helpers at the top find the page on top of the root view's detail navigation stack, poll view
 * models with Until until they reach a state, and fire toolbar items and gestures as a tap would.
 * Most tests start from SignedIn or LoggedIn and wait for the home view model's first grid. They
 * then navigate, pull, tap or change data through PutElsewhere, and wait for the objects already
 * on screen to update. The settings test instead starts the launcher from stored settings and ends
 * by waiting for the process to end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ActivityThread = Android.App.ActivityThread;
using Android.Content;
using BelroFen.Controls;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    // The home page (the server's init page: a grid of tiles and, every 15 s, a second grid with
    // the alarm node "Plant alarms" and a graph), dashboards, notifications followed live, a
    // link of unknown kind and the settings page, in the app started as the launcher does
    // against the server stand-in in-process.
    public class HomeTests : TestApp
    {
        // A toast while it is on screen.
        static Task<Toast> Toasted(string message) => Until(() => { lock (UserDialogs.Instance.Toasts) return UserDialogs.Instance.Toasts.FirstOrDefault(t => t.Message == message); });

        /// <summary>
        /// Null while the detail is not a navigation page, so a probe passed to Until returns null
        /// instead of throwing and the wait goes on.
        /// </summary>
        static Page Shown(RootView root) => (root.Detail as NavigationPage)?.CurrentPage;

        // The home page once its first grid is on screen.
        static async Task<DashboardVM> Home(RootView root) =>
            await Until(() => Shown(root)?.BindingContext is DashboardVM vm && vm.IsVisibleElements && vm.Elements2 != null ? vm : null);

        /// <summary>
        /// Tiles are compared by their hierarchy element id only, so order and repeats are checked
        /// but titles are not.
        /// </summary>
        static IEnumerable<string> Ids(IEnumerable<ElementoDashboard> tiles) => tiles.Select(e => e.Id_Elemento_Jerarquia);

        /// <summary>
        /// Activate goes through IMenuItemController, which runs the item's command or Clicked
        /// handler as a tap does; it runs on the main thread because those handlers touch views.
        /// </summary>
        static Task Activate(ToolbarItem item) => Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)item).Activate());

        /// <summary>
        /// Flattens every section of the page's one TableView into a single array of cells; Single
        /// throws if the page has no table or more than one.
        /// </summary>
        static Cell[] Cells(Page page) => Tree(page).OfType<TableView>().Single().Root.SelectMany(s => s).ToArray();

        // The settings' time zone text once it has been worked out.
        static Task<string> Zone(Cell[] cells) =>
            Until(() => cells.OfType<TextCell>().Single(c => c.AutomationId == "timeZoneCell").Text is string t && t.Length > 0 ? t : null);

        [Fact]
        public async Task AfterLoginTheHomePageShowsTheInitPageTilesInGridOrder()
        {
            var root = await LoggedIn("demo");

            var home = await Home(root);

            Assert.IsType<DashboardView>(Shown(root));
            Assert.Equal(AppResources.MenuMain, home.Title);
            // The ids are in the order the init page's grid lays the tiles out, not sorted: 14,
            // 16, 19, 17, 11.
            Assert.Equal(new[] { "14", "16", "19", "17", "11" }, Ids(home.Elements));
            Assert.Equal(new[] { "Operations", "Pumping station" }, home.Elements.Take(2).Select(e => e.Titulo));
            // The empty-page label stays hidden because the first grid has tiles.
            Assert.False(home.IsVisibleLabelEmpty);
        }

        [Fact]
        public async Task TheHomePagesFirstScreenShowsEachTileOnce()
        {
            var root = await SignedIn();
            var home = await Home(root);

            var grid = Tree(Shown(root)).OfType<ExtendedGridDashboards>().First();
            // Comparing the grid children's binding contexts with the view model's list, in order,
            // catches a tile that is laid out twice or missing.
            Assert.Equal(Ids(home.Elements), Ids(grid.Children.Select(c => (ElementoDashboard)c.BindingContext)));
        }

        [Fact]
        public async Task TheHomePageTurnsToItsSecondScreenAfterTheFirstOnesTransitionTime()
        {
            var root = await SignedIn();
            var home = await Home(root);
            // The clock starts only once the first grid is visible, so the page's own load time is
            // not counted.
            var clock = Stopwatch.StartNew();

            await Until(() => home.IsVisibleElements2 ? home : null);

            // The bounds allow for the 15 s transition plus polling delay on a slow machine; 14
            // leaves slack for the clock starting just after the grid turned visible.
            Assert.InRange(clock.Elapsed.TotalSeconds, 14, 28);
            // The two screens alternate, so showing the second grid hides the first.
            Assert.False(home.IsVisibleElements);
            Assert.Equal(new[] { "15", "12" }, Ids(home.Elements2));
        }

        [Fact]
        public async Task PullingADashboardReloadsItsTilesButTheHomePageWithTransitionsCannotBePulled()
        {
            var root = await SignedIn();
            var home = await Home(root);
            // The home page's screens move, so its pull control is taken away.
            await Until(() => Tree(Shown(root)).OfType<SfPullToRefresh>().Any() ? null : home);
            // The view model's flag agrees with the control that was taken out of the tree.
            Assert.False(home.IsEnabledPullToRefresh);

            // Plant > Pumping overview (18) from the hierarchy.
            await Device.InvokeOnMainThreadAsync(() => root.NavigateTo(MenuOptions.OPTIONS[typeof(HierarchyVM)]));
            // Each step waits for the hierarchy page that lists the next name, then taps that row
            // by its index in the view model's list.
            foreach (var name in new[] { "Plant", "Pumping overview" })
            {
                // The page only matches once its rows include the name to tap, so the tap never
                // lands on a level that is still loading.
                var page = await Until(() => Shown(root) is Page h && (h.BindingContext as HierarchyVM)?.Hierarchies?.Any(n => n.Nombre == name) == true ? h : null);
                var rows = ((HierarchyVM)page.BindingContext).Hierarchies.ToList();
                await Device.InvokeOnMainThreadAsync(() => Tree(page).OfType<SfListView>().Single().RaiseItemTapped(rows.FindIndex(n => n.Nombre == name)));
            }
            var view = await Until(() => Shown(root) as DashboardView);
            // Waiting until IsRunningActivity clears means the first load has finished, so any
            // later change of Elements can only come from the pull.
            var vm = await Until(() => view.BindingContext is DashboardVM d && d.Elements != null && !d.IsRunningActivity ? d : null);
            // Kept by reference: the reload replaces the collection, and the wait below detects
            // this by comparing references.
            var before = vm.Elements;

            // Pull returns whether the control started a refresh; true shows that pulling is
            // enabled on this dashboard.
            Assert.True(await Device.InvokeOnMainThreadAsync(() => Tree(view).OfType<SfPullToRefresh>().Single().Pull()));

            await Until(() => vm.Elements != before && !vm.IsBusy ? vm : null);
            // Dashboard 18 holds the tiles 16 and 11.
            Assert.Equal(new[] { "16", "11" }, Ids(vm.Elements));
            // The spinner has stopped once the reload is over.
            Assert.False(Tree(view).OfType<SfPullToRefresh>().Single().IsRefreshing);
        }

        [Fact]
        public async Task TheAlarmNodeTileListsTheAlarmsOfItsNode()
        {
            var root = await SignedIn();

            // The tile is on the second screen, built while the first shows.
            var tile = await Until(() => (Shown(root)?.BindingContext as DashboardVM)?.Elements2?.FirstOrDefault(e => e.ViewModelAlarms?.Alarms?.Count > 0));

            // Tile 15 is the alarm node; its alarms come from the alarms view model it holds.
            Assert.Equal("15", tile.Id_Elemento_Jerarquia);
            var pids = tile.ViewModelAlarms.Alarms.Select(a => a.Pid).Distinct().ToList();
            // Subset lets the tile hold only some of the three tags at this moment, while any
            // other tag fails the assertion.
            Assert.Subset(new HashSet<string> { "FT-101", "LT-104", "PS-103" }, pids.ToHashSet());
            // Every alarm listed lies within 73 hours back from now.
            Assert.True(tile.ViewModelAlarms.Alarms.All(a => a.Date > DateTime.UtcNow.AddHours(-73)));
        }

        [Fact]
        public async Task TheAlarmNodeTileGoesOnUpdatingAfterItsAlarmsPageWasOpened()
        {
            var root = await SignedIn();
            // The tile object is kept so the test can check that this same instance still updates
            // after the navigation.
            var tile = (await Home(root)).Elements2.First(e => e.ViewModelAlarms != null);
            await Device.InvokeOnMainThreadAsync(() => tile.TapCommand.Execute(null));
            await Until(() => Shown(root) as AlarmsView);
            // Back through the activity, as the hardware key does, pops the alarms page.
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            await Until(() => Shown(root) as DashboardView);

            var alarm = tile.ViewModelAlarms.Alarms.First(a => !a.Ack);
            // The alarm is recognized outside the app, so only the tile's own refresh can flip
            // Ack.
            await PutElsewhere("api/Alarms/Recognize?guid=" + alarm.Id);

            // Waiting on the same alarm object requires the tile to update its items in place
            // after its alarms page was left.
            await Until(() => alarm.Ack ? alarm : null);
        }

        [Fact]
        public async Task PlayingTheNotificationsShowsAStatusTheServerChanged()
        {
            var root = await SignedIn();
            var page = await Open<NotificationsView>(root, typeof(NotificationsVM));
            // Thirty is the size of the first page of notifications.
            var vm = await Until(() => page.BindingContext is NotificationsVM n && n.Notifications.Count == 30 && !n.IsRunningActivity ? n : null);
            // Status 0 marks a notification that was only sent.
            var sent = vm.Notifications.First(n => n.Status == 0);

            await Activate(page.ToolbarItems.Single(i => i.Text == AppResources.RechargeRealTime));
            // Starting live recharge turns its toolbar icon to pause.
            Assert.Equal("ic_pause", vm.ToolBarRechargingIcon);
            // Acknowledged from outside the app, the row can only change through the live polling.
            await PutElsewhere("api/Notification/Acknowledge?GUID=" + sent.Identificador);

            await Until(() => sent.Status == 3 ? sent : null);
            // The row is updated in place: a replaced or duplicated row would fail Same or Single.
            Assert.Same(sent, vm.Notifications.Single(n => n.Identificador == sent.Identificador));
        }

        [Fact]
        public async Task ALinkOfUnknownKindShowsNotSupportedAndBackReturnsToTheMainPage()
        {
            var root = await SignedIn();
            // The main page must be up before the link arrives, so that back has a page to return
            // to.
            await Until(() => Shown(root) as DashboardView);

            // A view intent whose page value the app does not handle.
            ActivityThread.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("sellanor://elements?id=14&page=unknown")));
            var error = await Until(() => Shown(root) as ErrorView);
            Assert.Contains(Tree(error).OfType<Label>(), l => l.Text == AppResources.NoPermalinkSupported);

            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            // MainPage is read afresh on each poll, so the wait passes whether back restores the
            // same root or a new one.
            await Until(() => (Application.Current.MainPage as RootView) is RootView main && Shown(main) is DashboardView ? main : null);
        }

        [Fact]
        public async Task LoggedOutTheServerIsValidatedAndANewOneIsSavedBeforeTheAppCloses()
        {
            // Logged out after a session: the server is kept, and the login page offers the gear.
            new AppSettings { Server = "http://127.0.0.1", Port = "5080" };
            // Forms and the initializer are set up again here, as on a cold start of the process.
            Forms.Init(null, null);
            await Device.InvokeOnMainThreadAsync(() => new AppInitializer(new AppSettings()));
            // Started through the launcher intent, the app picks its first page itself; the test
            // expects the login page.
            ActivityThread.StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
            var login = await Until(() => (Application.Current?.MainPage as NavigationPage)?.CurrentPage as LoginView);
            var gear = Tree(login).OfType<StackLayout>().Single(l => l.AutomationId == "wrapperConfiguration");
            // The gear is a StackLayout with a tap recognizer, so the tap is sent to the
            // recognizer directly.
            await Device.InvokeOnMainThreadAsync(() => gear.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(gear));
            var settings = await Until(() => (Application.Current.MainPage as NavigationPage)?.CurrentPage as ExternalSettingsView);
            var cells = Cells(settings);
            var address = cells.OfType<EntryCell>().Single(c => c.Label == AppResources.Server);
            var save = settings.ToolbarItems.Single(i => i.AutomationId == "saveBTN");
            // While not connected, the zone cell shows this text rather than an offset.
            Assert.Equal(AppResources.TimeZoneNotConnected, await Zone(cells));

            // A port that is no number (the address rule itself is SMFrameworkTests').
            await Device.InvokeOnMainThreadAsync(() => address.Text = "plant.example.com:80a");
            // Saving with the bad port is refused with a toast and nothing is stored.
            await Activate(save);
            await Toasted(AppResources.InvalidData);
            Assert.Equal("http://127.0.0.1", new AppSettings().Server);

            var ended = new TaskCompletionSource<string>();
            // Subscribed before the valid save so the end of the process cannot be missed;
            // TrySetResult ignores any later end.
            ActivityThread.Ended += (s, reason) => ended.TrySetResult(reason);
            await Device.InvokeOnMainThreadAsync(() => address.Text = "plant.example.com:8080/api");
            await Activate(save);
            await Toasted(AppResources.SaveAndClose);
            // Checked right after the toast: the process must still be alive while the message
            // shows.
            Assert.False(ended.Task.IsCompleted);
            // Ten seconds bounds the wait, and the reason tells that the process was killed.
            Assert.Equal("process killed", await ended.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            var saved = new AppSettings();
            Assert.Equal(("http://plant.example.com", "8080", "api"), (saved.Server, saved.Port, saved.ApiPath));
        }

        [Fact]
        public async Task SettingsShowTheUsersTimeZoneAndTheAppVersion()
        {
            var root = await SignedIn();

            var settings = await Open<ExternalSettingsView>(root, typeof(ExternalSettingsVM));

            var cells = Cells(settings);
            // demo's time zone is shown as UTC with offset +0.
            Assert.Equal(AppResources.TimeZoneUTC + "+0", await Zone(cells));
            // The version cell joins the version label and the app's version, 2.7.0.
            Assert.Contains(cells.OfType<TextCell>(), c => c.Text == AppResources.ApplicationVersion + " 2.7.0");
        }
    }
}
