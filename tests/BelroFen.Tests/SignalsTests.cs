using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.ViewModels;
using BelroFen.Views;
using Acr.UserDialogs;
using Android.App;
using BelroFen.Services.Settings;
using SMFramework.Styles;
using Syncfusion.ListView.XForms;
using Syncfusion.SfCalendar.XForms;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    // The favourites' signals of the demo user (FT-101, LT-104) from the server stand-in, with
    // the app started by the launcher on a stored session.
    public class SignalsTests : TestApp
    {
        /// <summary>
        /// Holds the detail NavigationPage of the root used by the last helper call, and stays null
        /// until Open or Favorites has run.
        /// </summary>
        NavigationPage detail;

        // The menu's page of a view model, for a user who has logged in before.
        async Task<T> Open<T>(Type viewModel) where T : Page
        {
            var root = await SignedIn();
            var page = await Open<T>(root, viewModel);
            // It is taken from the same root after the page is open, so later waits on
            // detail.CurrentPage follow this root's navigation stack.
            detail = (NavigationPage)root.Detail;
            return page;
        }

        // The Favorites page with its two signals.
        async Task<SignalsView> Favorites()
        {
            var root = await SignedIn();
            var page = await Favorites(root);
            detail = (NavigationPage)root.Detail;
            return page;
        }

        // The messages the app toasts from now on.
        static List<string> Toasts()
        {
            // Each call subscribes anew and returns its own list, so toasts raised before the call
            // are not in it, and a null NewItems adds nothing.
            var toasts = new List<string>();
            UserDialogs.Instance.Toasts.CollectionChanged += (s, e) => toasts.AddRange(e.NewItems?.OfType<Toast>().Select(t => t.Message) ?? new string[0]);
            return toasts;
        }

        // Taps the rows of a signals list and then its chart toolbar item; the chart once its
        // series have their points.
        async Task<GraphsVM> Chart(Page page, params int[] rows)
        {
            // A SearchView also holds the recent-searches list, marked by the AutomationId
            // list_recents, so that list is skipped to reach the signal rows.
            var list = Tree(page).OfType<SfListView>().First(l => l.AutomationId != "list_recents");
            // All taps and the activation of the last toolbar item (the chart) run in one
            // main-thread call, so no other main-thread work runs between selecting the rows and
            // asking for the chart.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                foreach (var row in rows)
                {
                    list.RaiseItemTapped(row);
                }
                ((IMenuItemController)page.ToolbarItems.Last()).Activate();
            });
            var chart = await Until(() => (detail.CurrentPage as GraphsView)?.BindingContext as GraphsVM);
            return await Until(() => chart.Line0Data?.Count > 0 ? chart : null);
        }

        // Opens the chart's configuration and waits for its options from the server.
        async Task<FilterDatesView> Configuration()
        {
            // Toolbar item 0 of the chart page opens the configuration, and a picker with a
            // selection marks that the server's options have arrived.
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)detail.CurrentPage.ToolbarItems[0]).Activate());
            return await Until(() => detail.CurrentPage is FilterDatesView f && Tree(f).OfType<Picker>().Any(p => p.SelectedIndex >= 0) ? f : null);
        }

        // Taps the add (or remove) icon of a series in the configuration.
        static Task Tap(FilterDatesView filter, int series) =>
            Device.InvokeOnMainThreadAsync(() => Tree(filter).OfType<MR.Gestures.Image>().Single(i => i.StyleId == series.ToString()).RaiseTapped());

        [Fact]
        public async Task ASignalGroupNodeListsItsSignalsWithTheServersValuesAndUnits()
        {
            // It is opened as a plain Page because only its detail stack and hierarchy list are
            // used.
            await Open<Page>(typeof(HierarchyVM));
            async Task Tap(string name)
            {
                // Each tap pushes a new page, so its HierarchyVM and node list are awaited anew.
                // The row index tapped is the node's position in Hierarchies.
                var vm = await Until(() => detail.CurrentPage.BindingContext as HierarchyVM);
                var node = await Until(() => vm.Hierarchies?.FirstOrDefault(h => h.Nombre == name));
                await Device.InvokeOnMainThreadAsync(() => Tree(detail.CurrentPage).OfType<SfListView>().First().RaiseItemTapped(vm.Hierarchies.IndexOf(node)));
            }
            // Plant is a hierarchy level and Pumping station is its point group, whose tap opens a
            // SignalsView.
            await Tap("Plant");
            await Tap("Pumping station");

            var signals = await Until(() => (detail.CurrentPage as SignalsView)?.BindingContext as SignalsVM);
            // Five rows are not enough on their own: IsRunningActivity being false shows loading
            // has ended, so the values checked below are the server's.
            var rows = await Until(() => signals.Signals.Count == 5 && !signals.IsRunningActivity ? signals.Signals.ToList() : null);
            Assert.Equal(new[] { "FT-101", "PS-103", "PT-105", "TT-106", "XV-107" }, rows.Select(r => r.signal.PID));
            // Analog values carry two decimals and their unit, for example "12.50 m3/h", while the
            // digital PS-103 shows a state text instead.
            Assert.Matches(@"^\d+\.\d\d m3/h$", rows[0].ValueWithFormat);
            Assert.Matches(@"^(Running|Stopped)$", rows[1].ValueWithFormat);
            Assert.Matches(@"^\d+\.\d\d bar$", rows[2].ValueWithFormat);
        }

        [Fact]
        public async Task ThePlayButtonRefreshesTheValuesUntilThePauseButtonStopsIt()
        {
            // The real-time refresh setting is lowered to one second before the page opens, so
            // refreshes show up within the waits below.
            new AppSettings().RechargingSecondsRealTime = 1;
            var page = await Favorites();
            var vm = (SignalsVM)page.BindingContext;
            var play = page.ToolbarItems[0];

            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)play).Activate());
            // The value object is sampled before play, and Until waits for a different one, which
            // proves at least one refresh ran.
            var first = vm.Signals[0].realTimeValue;
            await Until(() => vm.Signals[0].realTimeValue != first ? vm : null);
            Assert.Equal("ic_pause", ((FileImageSource)play.IconImageSource).File);

            // The 500 ms pause lets a refresh already in flight land before sampling. The next 2.5
            // s span more than two one-second intervals, and Assert.Same demands the very same
            // object, so any refresh in that time fails the test.
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)play).Activate());
            await Task.Delay(500);
            var paused = vm.Signals[0].realTimeValue;
            await Task.Delay(2500);
            Assert.Same(paused, vm.Signals[0].realTimeValue);
            Assert.Equal("ic_play", ((FileImageSource)play.IconImageSource).File);
        }

        [Fact]
        public async Task TappedRowsAreSelectedUpToTheLimitAndOnlyAnalogUntilTappedAgain()
        {
            var page = await Favorites();
            var list = Tree(page).OfType<SfListView>().First();
            var rows = ((SignalsVM)page.BindingContext).Signals;
            var toasts = Toasts();
            // MAXIMUM_SIGNALS is static, so its value is kept here and restored in finally, which
            // leaves the limit unchanged even when an assertion throws.
            var limit = SignalsVM.MAXIMUM_SIGNALS;
            try
            {
                // Lowered, so that the second favourite is one too many.
                SignalsVM.MAXIMUM_SIGNALS = 1;
                // Both taps run in one main-thread call: row 0 takes the only slot, so row 1 must
                // be refused with the message formatted for a limit of 1 and stay unselected.
                await Device.InvokeOnMainThreadAsync(() => { list.RaiseItemTapped(0); list.RaiseItemTapped(1); });
                Assert.Equal(string.Format(AppResources.CannotSelectMoreSignals, 1), await Until(() => toasts.FirstOrDefault()));
                Assert.Equal(Colors.noSelectedColor, rows[1].SelectionColor);
            }
            finally
            {
                SignalsVM.MAXIMUM_SIGNALS = limit;
            }

            // A point of another type (as a folder point would come from the server).
            rows[1].signal.TipoPunto = 3;
            // With the limit restored, row 1 is refused for its point type alone. Skip(1) passes
            // over the first toast, which is still in the list.
            await Device.InvokeOnMainThreadAsync(() => list.RaiseItemTapped(1));
            Assert.Equal(AppResources.OnlyAnalog, await Until(() => toasts.Skip(1).FirstOrDefault()));
            // Row 0 keeps the selection colour from its first tap through both refusals.
            Assert.Equal(new[] { Colors.MainColor, Colors.noSelectedColor }, rows.Select(r => r.SelectionColor));

            // Tapping a selected row deselects it, and the static count falling to 0 shows that
            // neither refused row was counted.
            await Device.InvokeOnMainThreadAsync(() => list.RaiseItemTapped(0));
            Assert.Equal(0, SignalWithRealTime.SignalsSelectedCount);
        }

        [Fact]
        public async Task TheChartHasOneSeriesWithTheServersPointsPerSelectedSignal()
        {
            var chart = await Chart(await Favorites(), 0, 1);

            await Until(() => chart.Line1Data?.Count > 0 ? chart : null);
            Assert.StartsWith("FT-101 (", chart.Line0Info);
            Assert.StartsWith("LT-104 (", chart.Line1Info);
            // No third series may exist, and a null list counts as empty.
            Assert.Empty(chart.Line2Data ?? new List<FormattedLineData>());
            Assert.All(chart.Line1Data, p => Assert.InRange(p.YValue, 30, 90));
        }

        [Fact]
        public async Task OfflineTheChartIsRefused()
        {
            var page = await Favorites();
            var toasts = Toasts();
            // The list loaded while the server was running, and the toasts are collected before it
            // stops, so the toast below must come from the chart tap.
            await server.StopAsync();

            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)page.ToolbarItems.Last()).Activate());

            Assert.Equal(AppResources.OfflineMessageGraphUse, await Until(() => toasts.FirstOrDefault()));
            // The refused chart leaves the signals page on top.
            Assert.IsType<SignalsView>(detail.CurrentPage);
        }

        [Fact]
        public async Task ARangePickedInTheCalendarReloadsTheChartForThoseDays()
        {
            var chart = await Chart(await Favorites(), 0);
            // The start day is ten days before the visible end. For example, with an end on the
            // 20th the range picked is the 10th to the 12th.
            var from = chart.VisibleRangeEndDate.Date.AddDays(-10);

            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)detail.CurrentPage.ToolbarItems[0]).Activate());
            var filter = await Until(() => detail.CurrentPage is FilterDatesView f && Tree(f).OfType<Picker>().Any(p => p.SelectedIndex >= 0) ? f : null);
            // The date-range icon is found by its image file, and its tap recognizer is fired
            // directly, as a finger tap would.
            var range = Tree(filter).OfType<Image>().Single(i => (i.Source as FileImageSource)?.File == "ic_date_range_white");
            await Device.InvokeOnMainThreadAsync(() => range.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(range));
            var calendar = await Until(() => detail.CurrentPage as CalendarView);
            // The range is set and the calendar's accept item activated in one main-thread call,
            // so the range is already in place when accepting.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                Tree(calendar).OfType<SfCalendar>().Single().SelectedRange = new SelectionRange(from, from.AddDays(2));
                ((IMenuItemController)calendar.ToolbarItems[0]).Activate();
            });
            // Accepting the calendar returns to the same filter page instance, whose accept item
            // then reloads the chart.
            await Until(() => detail.CurrentPage == filter ? filter : null);
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)filter.ToolbarItems[0]).Activate());

            // The earlier data runs up to the visible end, ten days after from. A last point
            // before from + 4 days can therefore only come from data reloaded for the picked days.
            await Until(() => chart.Line0Data.Last().XValue < from.AddDays(4) ? chart : null);
            Assert.Equal(from, chart.VisibleRangeStartDate.Date);
            Assert.Equal(from.AddDays(2), chart.VisibleRangeEndDate.Date);
        }

        [Fact]
        public async Task SearchedSignalsShowTheirValuesAndChartTheLastSevenDaysOnALaterSearchPage()
        {
            // A second Search page, the first one collected.
            var root = await SignedIn();
            // A Signals page is opened between the two Search pages, so the search used below is a
            // later page. GC.Collect and WaitForPendingFinalizers then give the earlier,
            // unreferenced page's finalizers a chance to run first.
            await Open<SearchView>(root, typeof(SearchVM));
            await Open<SignalsView>(root, typeof(SignalsVM));
            var search = await Open<SearchView>(root, typeof(SearchVM));
            detail = (NavigationPage)root.Detail;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var vm = (SearchVM)search.BindingContext;

            // Setting SearchText starts the search, and "flow" must match only FT-101.
            await Device.InvokeOnMainThreadAsync(() => vm.SearchText = "flow");
            var rows = await Until(() => vm.SearchResultsSignals.Count > 0 ? vm.SearchResultsSignals.ToList() : null);
            Assert.Equal("FT-101", Assert.Single(rows).signal.PID);
            Assert.EndsWith(" m3/h", rows[0].ValueWithFormat);

            // The first child of the search page holds the signal results list, whose row 0 Chart
            // taps before opening the chart.
            var chart = await Chart(search.Children[0], 0);
            Assert.Equal(TimeSpan.FromDays(7), chart.VisibleRangeEndDate - chart.VisibleRangeStartDate);
            // The visible end must be within five minutes of UtcNow either way, which leaves room
            // for load time.
            Assert.InRange(chart.VisibleRangeEndDate, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            // Points over twice the visible span, ending now.
            Assert.Equal(TimeSpan.FromDays(14), chart.EndDate - chart.StartDate);
            // The first point must lie within four hours of StartDate, so the loaded points begin
            // at the start of the 14-day span.
            Assert.InRange(chart.Line0Data.First().XValue, chart.StartDate, chart.StartDate.AddHours(4));
        }

        [Fact]
        public async Task ALeftSwipeOpensTheSignalsDetailsWithItsComments()
        {
            var list = Tree(await Favorites()).OfType<SfListView>().First();

            // A left swipe of 120 on row 1 (LT-104) opens that signal's details page.
            await Device.InvokeOnMainThreadAsync(() => list.Swipe(1, SwipeDirection.Left, 120));
            var vm = await Until(() => (detail.CurrentPage as SignalDetailsView)?.BindingContext as SignalDetailsVM);
            // A real-time value, finished loading and graph points together mark the page as fully
            // loaded, so the comment fields below hold the server's answer.
            await Until(() => vm.RealTime != null && !vm.IsRunningActivity && vm.LineData?.Count > 0 ? vm : null);

            Assert.Equal("LT-104", vm.SignalName);
            Assert.True(vm.IsVisibleComments);
            Assert.Equal("Ultrasonic", vm.Comentarios);
        }

        [Fact]
        public async Task LeavingTheSignalsDetailsWhileItsGraphReloadsStopsItsPolling()
        {
            // With a one-second interval, a poll that survived would land several times in the 3.5
            // s counting window.
            new AppSettings().RechargingSecondsRealTime = 1;
            var list = Tree(await Favorites()).OfType<SfListView>().First();
            await Device.InvokeOnMainThreadAsync(() => list.Swipe(1, SwipeDirection.Left, 120));
            var page = await Until(() => detail.CurrentPage as SignalDetailsView);
            var vm = (SignalDetailsVM)page.BindingContext;
            // The switch must be enabled and the graph drawn before toggling, so the toggle starts
            // a real reload.
            await Until(() => vm.IsEnabledSwitch && vm.LineData?.Count > 0 ? vm : null);

            // The anomalies switch reloads the graph, which polls only after one interval: back
            // before that.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // The toggle and the back press run in one main-thread call, so the page is left
                // before the reloaded graph's first interval ends.
                Tree(page).OfType<Switch>().Single().IsToggled = true;
                ActivityThread.Current.OnBackPressed();
            });
            await Until(() => detail.CurrentPage as SignalsView);
            // The 2.5 s wait lets requests already sent finish before counting begins, so only
            // requests made after leaving are counted.
            await Task.Delay(2500);
            int polls = 0;
            // The server's http.server.request.duration instrument records one measurement per
            // handled request, and any measurement tagged /api/RealTime counts as a poll. At a
            // one-second interval, a polling page would add about three.
            using var meter = new MeterListener { InstrumentPublished = (i, l) => { if (i.Name == "http.server.request.duration") l.EnableMeasurementEvents(i); } };
            meter.SetMeasurementEventCallback<double>((i, v, tags, s) => { foreach (var t in tags) if ("/api/RealTime".Equals(t.Value)) Interlocked.Increment(ref polls); });
            meter.Start();
            await Task.Delay(3500);

            Assert.Equal(0, polls);
        }

        [Fact]
        public async Task RowsAreStillSelectedOnceTheFirstSignalsPageIsCollected()
        {
            // Favorites, then Search, then Favorites again leaves the first Favorites page
            // unreferenced, and GC gives it a chance to be collected and finalized before the
            // second page's row is tapped.
            var root = await SignedIn();
            await Favorites(root);
            await Open<SearchView>(root, typeof(SearchVM));
            var list = Tree(await Favorites(root)).OfType<SfListView>().First();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            await Device.InvokeOnMainThreadAsync(() => list.RaiseItemTapped(0));
            // The count must reach 1, so the earlier page's collection must not disturb the
            // selection on the new page.
            Assert.Equal(1, SignalWithRealTime.SignalsSelectedCount);
        }

        [Fact]
        public async Task TheChartsConfigurationKeepsEachSeriesInterpolation()
        {
            var signals = await Favorites();
            var list = Tree(signals).OfType<SfListView>().First();
            // Two rows are selected, and the chart is then asked for through ChartCommand on the
            // view model instead of the toolbar item.
            await Device.InvokeOnMainThreadAsync(() => { list.RaiseItemTapped(0); list.RaiseItemTapped(1); });
            await Device.InvokeOnMainThreadAsync(() => ((SignalsVM)signals.BindingContext).ChartCommand.Execute(null));
            var graphs = await Until(() => detail.CurrentPage as GraphsView);
            var chart = (GraphsVM)graphs.BindingContext;
            await Until(() => chart.Line1Info?.StartsWith("LT-104 (") == true ? chart : null);

            // Opens the configuration and waits for its options from the server.
            async Task<List<Picker>> Configure()
            {
                await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)graphs.ToolbarItems[0]).Activate());
                var filter = await Until(() => detail.CurrentPage as FilterDatesView);
                return await Until(() =>
                {
                    // Interpolation pickers are told apart by offering None. Three of them, with
                    // the third one selected, mark the options as loaded.
                    var pickers = Tree(filter).OfType<Picker>().Where(p => p.Items.Contains(AppResources.None)).ToList();
                    return pickers.Count == 3 && pickers[2].SelectedIndex >= 0 ? pickers : null;
                });
            }
            var interpolations = await Configure();
            await Device.InvokeOnMainThreadAsync(() => interpolations[1].SelectedIndex = interpolations[1].Items.IndexOf("Linear"));
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)detail.CurrentPage.ToolbarItems[0]).Activate());
            await Until(() => chart.Line0Info?.Contains("Linear") == true ? chart : null);

            // On reopening, the pickers must keep the choices made: nothing in the first, Linear
            // in the second and None in the third.
            Assert.Equal(new[] { null, "Linear", "None" }, (await Configure()).Select(p => p.SelectedItem));
        }

        [Fact]
        public async Task WithoutInterpolationTheChartsSeriesAreDuplicatedAndRemoved()
        {
            // VersionManager.ActualVersion is static. It is set only after the chart has loaded,
            // and finally resets it to null even when the test throws.
            var chart = await Chart(await Favorites(), 0);
            // A 2.1 server, whose charts have no interpolation.
            VersionManager.ActualVersion = VersionManager.Version21;
            try
            {
                // Two copies, then the first one removed.
                var filter = await Configuration();
                await Tap(filter, 0);
                await Tap(filter, 0);
                await Tap(filter, 1);
                // Every statistic picker, recognized by offering Average, must have a selection
                // after the copies and the removal.
                Assert.All(Tree(filter).OfType<Picker>().Where(p => p.Items.Contains(AppResources.StatisticAverage)), p => Assert.NotEqual(-1, p.SelectedIndex));
                await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)filter.ToolbarItems[0]).Activate());
                await Until(() => chart.Line1Info?.StartsWith("FT-101 (") == true && !chart.IsRunningActivity ? chart : null);

                // Once accepted, two more copies and the last one removed.
                filter = await Configuration();
                await Tap(filter, 0);
                await Tap(filter, 0);
                // Two series were accepted and two copies added, which lists four series, so index
                // 3 is the last one.
                await Tap(filter, 3);
                await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)filter.ToolbarItems[0]).Activate());
                // The test passes once accepting leads back to the chart page.
                await Until(() => detail.CurrentPage as GraphsView);
            }
            finally
            {
                VersionManager.ActualVersion = null;
            }
        }

        [Fact]
        public async Task RemovingADuplicatedSeriesLeavesEachInterpolationOfferedOnce()
        {
            await Chart(await Favorites(), 0);
            var filter = await Configuration();
            // Counts the pickers offering exactly None, Linear and Step in that order, so a picker
            // listing any entry twice is not counted.
            int OfferingEachOnce() => Tree(filter).OfType<Picker>().Count(p => p.Items.SequenceEqual(new[] { AppResources.None, "Linear", "Step" }));

            // Three copies of FT-101, then the first copy and then the last one removed.
            await Tap(filter, 0);
            await Tap(filter, 0);
            await Tap(filter, 0);
            await Tap(filter, 1);
            Assert.Equal(4, OfferingEachOnce());
            // The second removal must leave exactly one matching picker fewer, with every
            // remaining picker still offering each interpolation once.
            await Tap(filter, 2);
            Assert.Equal(3, OfferingEachOnce());
        }

        [Fact]
        public async Task SeriesOfDifferentTypesAreNotOfferedTheStatisticsChartsLeaveOut()
        {
            var page = await Favorites();
            // LT-104 as a digital point, as PS-103 is on the server.
            ((SignalsVM)page.BindingContext).Signals[1].signal.TipoPunto = 1;
            // The chart now mixes a digital series with an analog one.
            await Chart(page, 0, 1);

            // The items of all pickers are gathered: Count must be offered, and both samples
            // statistics must be left out.
            var offered = Tree(await Configuration()).OfType<Picker>().SelectMany(p => p.Items).ToList();
            Assert.Contains(AppResources.StatisticCount, offered);
            Assert.DoesNotContain(AppResources.StatisticSamplesTrue, offered);
            Assert.DoesNotContain(AppResources.StatisticSamplesFalse, offered);
        }

        [Fact]
        public async Task EmptyingTheSearchShowsTheRecentSearchesWithTheRowThatClearsThem()
        {
            var search = await Open<SearchView>(typeof(SearchVM));
            var vm = (SearchVM)search.BindingContext;

            // A search is typed, saved as recent and then cleared in one main-thread call, so the
            // recents list is filled before it is read.
            await Device.InvokeOnMainThreadAsync(() => { vm.SearchText = "XT-"; SearchVM.SaveSearchRecentsAndDonate("XT-"); vm.SearchText = ""; });

            // The recents list is found by its AutomationId, and its displayed items must be the
            // saved search followed by the row that clears the recents.
            var recents = Tree(search).OfType<SfListView>().First(l => l.AutomationId == "list_recents").DataSource.DisplayItems.Cast<Recent>();
            Assert.Equal(new[] { false, true }, recents.Select(r => r.isRemoveRecentsItem));
        }
    }
}
