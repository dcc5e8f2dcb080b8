/*
 * Drives the menu's alarm list of the signed-in app through its views: opening it, filtering it on
 * the filter page, paging it by scrolling, acknowledging a row by swipe and opening a row's
 * details. The root page is kept in a field, so the first MenuAlarms call of a test signs in and
 * later calls reuse that navigation. Filter, Rows and LastWeek build on MenuAlarms in that order,
 * and each waits for the view model to be idle before rows are read. UI actions run through
 * Device.InvokeOnMainThreadAsync, and each wait polls a probe that gives null until its condition
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ActivityThread = Android.App.ActivityThread;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using Syncfusion.ListView.XForms;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    // The alarm list of the demo user from the server stand-in, whose alarms are the episodes of
    // FT-101 (HIGH), TT-102 (MEDIUM), PS-103 (LOW) and LT-104 (CRITICAL) over the last 30 days.
    public class AlarmsTests : TestApp
    {
        /// <summary>
        /// Set by the first MenuAlarms call or by a test that signs in itself; xUnit makes a new
        /// instance for each test, so it starts null in every test.
        /// </summary>
        RootView root;

        /// <summary>
        /// Cast to NavigationPage so the tests can read CurrentPage, the page pushed last.
        /// </summary>
        NavigationPage Detail => (NavigationPage)root.Detail;

        /// <summary>
        /// Activates the toolbar item at the given index as a tap would; Filter relies on index 1
        /// of an alarms page opening its filter page, and index 0 of the filter and search pages
        /// accepting.
        /// </summary>
        static Task Tap(Page page, int item) =>
            Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)page.ToolbarItems[item]).Activate());

        // The alarms page of the menu once it has loaded, opened from the home page once its
        // tiles are built (as a signed-in start waits for): the alarm node's tile clears the
        // stored "alarms from the menu" flag that the menu's list reads on each load.
        async Task<AlarmsView> MenuAlarms()
        {
            // Signs in only on the first call in a test, so reopening the alarms later reuses the
            // same root and its stack.
            if (root == null)
            {
                root = await SignedIn();
            }
            var page = await Open<AlarmsView>(root, typeof(AlarmsVM));
            // The probe gives the view model only once no activity runs and AlarmFilter is set, so
            // callers see the list with its filter loaded.
            await Until(() => page.BindingContext is AlarmsVM vm && !vm.IsRunningActivity && vm.AlarmFilter != null ? vm : null);
            return page;
        }

        // The filter page of an alarms page, its pickers loaded; changes them and accepts.
        async Task Filter(AlarmsView alarms, string period, string severity = null, Func<FilterAlarmsView, Task> more = null)
        {
            await Tap(alarms, 1);
            var filter = await Until(() => Detail.CurrentPage as FilterAlarmsView);
            // The pickers are read only once each has SelectedIndex >= 0, because their selections
            // appear only after their options have loaded.
            var pickers = await Until(() =>
            {
                var all = Tree(filter).OfType<Picker>().ToList();
                return all.All(p => p.SelectedIndex >= 0) ? all : null;
            });
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // pickers[0] holds the period and pickers[1] the severity; the texts are matched
                // against each picker's Items.
                pickers[0].SelectedIndex = pickers[0].Items.IndexOf(period);
                if (severity != null)
                {
                    pickers[1].SelectedIndex = pickers[1].Items.IndexOf(severity);
                }
            });
            // The optional step runs on the loaded filter page before it is accepted, for example
            // to choose signals.
            if (more != null)
            {
                await more(filter);
            }
            // Index 0 accepts the filter. The wait ends once the alarms page is back on top, but
            // its rows may still be reloading, so callers follow with Rows.
            await Tap(filter, 0);
            await Until(() => Detail.CurrentPage as AlarmsView);
        }

        // The rows of an alarms page once the probe holds for them and the page is idle.
        static async Task<List<Alarm>> Rows(AlarmsView page, Func<List<Alarm>, bool> probe)
        {
            var vm = (AlarmsVM)page.BindingContext;
            // Each check snapshots the rows with ToList, so the probe and the returned list see
            // the same items while the collection changes. An empty list never passes, so a probe
            // such as All(...) can't hold on no rows.
            return await Until(() => !vm.IsRunningActivity && vm.Alarms.Count > 0 && probe(vm.Alarms.ToList()) ? vm.Alarms.ToList() : null);
        }

        /// <summary>
        /// The first SfListView in the page's visual tree, which is the list of rows.
        /// </summary>
        static SfListView List(Page page) => Tree(page).OfType<SfListView>().First();

        // The menu's alarms of the last week: the first page of 100.
        async Task<AlarmsView> LastWeek()
        {
            var page = await MenuAlarms();
            await Filter(page, "Last week");
            // Exactly 100 rows means the first page has arrived; a second page makes it 200, as
            // the paging test shows.
            await Rows(page, r => r.Count == 100);
            return page;
        }

        [Fact]
        public async Task TheMenuKeepsTheUsersFilterAndPagesItsAlarmsFromTheServer()
        {
            // Sets the Last week filter from the menu, then goes to signals and back, so that the
            // reload must keep the user's filter.
            await LastWeek();
            await Open<SignalsView>(root, typeof(SignalsVM));
            var page = await MenuAlarms();
            await Rows(page, r => r.Count == 100);

            // Scrolling to row 98, near the end of the first 100, makes the list fetch the next
            // page, bringing it to 200.
            await Device.InvokeOnMainThreadAsync(() => List(page).ScrollToRow(98));
            var rows = await Rows(page, r => r.Count == 200);

            // 200 distinct ids means the second page repeats none of the first.
            Assert.Equal(200, rows.Select(a => a.Id).Distinct().Count());
            // Each row is no older than the next, which checks newest-first order across the seam
            // between the two pages.
            Assert.True(rows.Zip(rows.Skip(1), (a, b) => a.Date >= b.Date).All(x => x));
            // Even the 200th row lies within 8 days of now: the week filter with a day of slack.
            Assert.True(rows.Last().Date > DateTime.UtcNow.AddDays(-8));
            var flow = rows.First(a => a.Pid == "FT-101");
            // Severity 3 is FT-101's HIGH level, the same value the HIGH filter test expects.
            Assert.Equal(("Inlet flow high", 3), (flow.Description, flow.Severity));
            Assert.EndsWith(" m3/h", flow.ValueWithFormat);
            Assert.NotNull(flow.ImgSeverity);
        }

        [Fact]
        public async Task BackOnTheMenusAlarmsGoesToTheHomePage()
        {
            await MenuAlarms();

            // Back on the alarms page opened from the menu must lead to the home page, not out of
            // the app.
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());

            // Each cast is null-conditional, so a root or page of another type gives null and the
            // wait goes on.
            await Until(() => ((Application.Current.MainPage as RootView)?.Detail as NavigationPage)?.CurrentPage as DashboardView);
        }

        [Fact]
        public async Task PlayingTheListShowsAnAlarmAcknowledgedElsewhere()
        {
            var page = await LastWeek();
            // Row 3 is taken before playing; the test holds this object and watches it change in
            // place.
            var alarm = ((AlarmsVM)page.BindingContext).Alarms[3];
            await Tap(page, 0);

            // Acknowledges the alarm through the server's API from outside the app.
            await PutElsewhere("api/Alarms/Recognize?guid=" + alarm.Id);

            // Waits on the same Alarm instance, so the playing list must update the rows it
            // already holds.
            await Until(() => alarm.Ack ? alarm : null);
            Assert.Equal("demo", alarm.AckUser);
            Assert.NotNull(alarm.AckDate);
        }

        [Fact]
        public async Task TheFilteredListHoldsOnlyTheChosenSeverityAndPeriod()
        {
            var page = await MenuAlarms();

            await Filter(page, "Last day", "HIGH");

            // The probe waits until every row has Severity 3, so rows from the earlier unfiltered
            // load can't pass.
            var rows = await Rows(page, r => r.All(a => a.Severity == 3));
            Assert.All(rows, a => Assert.Equal("FT-101", a.Pid));
            // A range rather than an exact count, since a one-day window moves with the current
            // time.
            Assert.InRange(rows.Count, 60, 80);
            // The oldest row lies within one day of now, with one minute of slack for the time the
            // test takes.
            Assert.True(rows.Min(a => a.Date) > DateTime.UtcNow.AddDays(-1).AddMinutes(-1));
        }

        [Fact]
        public async Task ARightSwipeAcknowledgesTheAlarmOnTheServerOnceConfirmed()
        {
            var page = await LastWeek();
            var vm = (AlarmsVM)page.BindingContext;
            // The first unacknowledged row, so the swipe has something to acknowledge.
            var index = vm.Alarms.ToList().FindIndex(a => !a.Ack);
            var alarm = vm.Alarms[index];

            // A right swipe of 120 on that row asks for confirmation before it acknowledges
            // anything.
            await Device.InvokeOnMainThreadAsync(() => List(page).Swipe(index, SwipeDirection.Right, 120));
            var dialog = await Until(() => UserDialogs.Instance.Dialogs.FirstOrDefault());
            Assert.Equal(AppResources.MessageRecognizeAlarmTitle, dialog.Title);
            // Answering yes lets the acknowledgement go ahead; the test then waits on the same
            // Alarm object.
            dialog.Answer(true);
            await Until(() => alarm.Ack ? alarm : null);
            Assert.Equal(AppResources.NotifStatusRecognize, alarm.StatusDescripcionAction);

            // The list opened again from the menu comes from the server.
            await Open<SignalsView>(root, typeof(SignalsVM));
            // The alarm is found by Id among the reloaded first page and must carry the user name
            // the server recorded.
            var rows = await Rows(await MenuAlarms(), r => r.Count == 100);
            Assert.Equal("demo", rows.Single(a => a.Id == alarm.Id).AckUser);
        }

        [Fact]
        public async Task ALeftSwipeOpensTheAlarmsDetails()
        {
            var page = await LastWeek();
            var alarm = ((AlarmsVM)page.BindingContext).Alarms.First(a => a.Pid == "LT-104");
            // Its index in Alarms is the row index that Swipe needs.
            var index = ((AlarmsVM)page.BindingContext).Alarms.IndexOf(alarm);

            // A left swipe opens the details page instead of acknowledging.
            await Device.InvokeOnMainThreadAsync(() => List(page).Swipe(index, SwipeDirection.Left, 120));
            var details = await Until(() => (Detail.CurrentPage as AlarmDetailsView)?.BindingContext as AlarmDetailsVM);

            // Keying rows by their resource label checks each field by name, whatever the order.
            var rows = details.DataGridData.ToDictionary(d => d.name, d => d.value);
            Assert.Equal("LT-104", rows[AppResources.SignalPid]);
            Assert.Equal("Tank level low", rows[AppResources.SignalDescripcion]);
            // Dates show day first with seconds; an alarm with no EndDate shows an empty text.
            Assert.Equal(alarm.Date.ToString("dd/MM/yyyy HH:mm:ss"), rows[AppResources.Date]);
            Assert.Equal(alarm.EndDate?.ToString("dd/MM/yyyy HH:mm:ss") ?? "", rows[AppResources.EndDate]);
            Assert.Equal("CRITICAL", rows[AppResources.NotificationSeverity]);
        }

        [Fact]
        public async Task TheFiltersPlusBringsTheSignalsChosenInTheSearch()
        {
            var page = await MenuAlarms();

            await Filter(page, "Last week", more: async filter =>
            {
                // The first gesture image on the filter page opens the signal search.
                await Device.InvokeOnMainThreadAsync(() => Tree(filter).OfType<MR.Gestures.Image>().First().RaiseTapped());
                var search = await Until(() => Detail.CurrentPage as SignalsSearchView);
                await Device.InvokeOnMainThreadAsync(() => ((SearchVM)search.BindingContext).SearchText = "LT-104");
                // Waits for the list with AutomationId "list" to show exactly one item, the match
                // for LT-104.
                var list = await Until(() => Tree(search).OfType<SfListView>().FirstOrDefault(l => l.AutomationId == "list" && l.DataSource.DisplayItems.Count == 1));
                await Device.InvokeOnMainThreadAsync(() => list.RaiseItemTapped(0));
                // Index 0 of the search toolbar accepts the chosen signal and returns to the same
                // filter page instance.
                await Tap(search, 0);
                await Until(() => Detail.CurrentPage == filter ? filter : null);
                Assert.Equal(new[] { "LT-104" }, ((FilterAlarmsVM)filter.BindingContext).Signals.Select(s => s.signal.PID));
            });

            await Rows(page, r => r.All(a => a.Pid == "LT-104"));
            // The chosen signal's PID becomes the alarm filter's only tag.
            Assert.Equal(new[] { "LT-104" }, ((AlarmsVM)page.BindingContext).AlarmFilter.Tags);
        }

        [Fact]
        public async Task TheAlarmToolbarOfTheFavoritesListsTheAlarmsOfTheSelectedSignals()
        {
            // Signs in here without MenuAlarms, so root is set for Detail.
            root = await SignedIn();
            var signals = await Favorites(root);
            // Selects favourite 1 before the alarm command, which lists only the selected signals'
            // alarms; the tags check shows that is LT-104.
            await Device.InvokeOnMainThreadAsync(() => List(signals).RaiseItemTapped(1));
            await Device.InvokeOnMainThreadAsync(() => ((SignalsVM)signals.BindingContext).AlarmCommand.Execute(null));
            var alarms = await Until(() => Detail.CurrentPage as AlarmsView);
            // The same readiness probe as MenuAlarms, since the command pushes this page instead
            // of the menu opening it.
            var vm = await Until(() => alarms.BindingContext is AlarmsVM a && !a.IsRunningActivity && a.AlarmFilter != null ? a : null);
            Assert.Equal(new[] { "LT-104" }, vm.AlarmFilter.Tags);

            await Filter(alarms, "Last week");

            var rows = await Rows(alarms, r => r.All(a => a.Pid == "LT-104"));
            // A range for LT-104's alarms over a week, as the window moves with the current time.
            Assert.InRange(rows.Count, 30, 50);
        }
    }
}
