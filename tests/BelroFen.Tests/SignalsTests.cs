using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.ViewModels;
using BelroFen.Views;
using Syncfusion.ListView.XForms;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    // The favourites' signals of the demo user (FT-101, LT-104) from the server stand-in, with
    // the app started by the launcher on a stored session.
    public class SignalsTests : TestApp
    {
        NavigationPage detail;

        // The menu's page of a view model, for a user who has logged in before.
        async Task<T> Open<T>(Type viewModel) where T : Page
        {
            var root = await SignedIn();
            var page = await Open<T>(root, viewModel);
            detail = (NavigationPage)root.Detail;
            return page;
        }

        // The Favorites page with its two signals.
        async Task<SignalsView> Favorites()
        {
            var page = await Open<SignalsView>(typeof(SignalsVM));
            return await Until(() => ((SignalsVM)page.BindingContext).Signals.Count == 2 ? page : null);
        }

        [Fact]
        public async Task ALeftSwipeOpensTheSignalsDetailsWithItsComments()
        {
            var list = Tree(await Favorites()).OfType<SfListView>().First();

            await Device.InvokeOnMainThreadAsync(() => list.Swipe(1, SwipeDirection.Left, 120));
            var vm = await Until(() => (detail.CurrentPage as SignalDetailsView)?.BindingContext as SignalDetailsVM);
            await Until(() => vm.RealTime != null && !vm.IsRunningActivity && vm.LineData?.Count > 0 ? vm : null);

            Assert.Equal("LT-104", vm.SignalName);
            Assert.True(vm.IsVisibleComments);
            Assert.Equal("Ultrasonic", vm.Comentarios);
        }

        [Fact]
        public async Task RowsAreStillSelectedOnceTheFirstSignalsPageIsCollected()
        {
            var root = await SignedIn();
            async Task<SignalsView> Favorites(RootView root)
            {
                var page = await Open<SignalsView>(root, typeof(SignalsVM));
                return await Until(() => ((SignalsVM)page.BindingContext).Signals.Count == 2 ? page : null);
            }
            await Favorites(root);
            await Open<SearchView>(root, typeof(SearchVM));
            var list = Tree(await Favorites(root)).OfType<SfListView>().First();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            await Device.InvokeOnMainThreadAsync(() => list.RaiseItemTapped(0));
            Assert.Equal(1, SignalWithRealTime.SignalsSelectedCount);
        }

        [Fact]
        public async Task TheChartsConfigurationKeepsEachSeriesInterpolation()
        {
            var signals = await Favorites();
            var list = Tree(signals).OfType<SfListView>().First();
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
                    var pickers = Tree(filter).OfType<Picker>().Where(p => p.Items.Contains(AppResources.None)).ToList();
                    return pickers.Count == 3 && pickers[2].SelectedIndex >= 0 ? pickers : null;
                });
            }
            var interpolations = await Configure();
            await Device.InvokeOnMainThreadAsync(() => interpolations[1].SelectedIndex = interpolations[1].Items.IndexOf("Linear"));
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)detail.CurrentPage.ToolbarItems[0]).Activate());
            await Until(() => chart.Line0Info?.Contains("Linear") == true ? chart : null);

            Assert.Equal(new[] { null, "Linear", "None" }, (await Configure()).Select(p => p.SelectedItem));
        }

        [Fact]
        public async Task EmptyingTheSearchShowsTheRecentSearchesWithTheRowThatClearsThem()
        {
            var search = await Open<SearchView>(typeof(SearchVM));
            var vm = (SearchVM)search.BindingContext;

            await Device.InvokeOnMainThreadAsync(() => { vm.SearchText = "XT-"; SearchVM.SaveSearchRecentsAndDonate("XT-"); vm.SearchText = ""; });

            var recents = Tree(search).OfType<SfListView>().First(l => l.AutomationId == "list_recents").DataSource.DisplayItems.Cast<Recent>();
            Assert.Equal(new[] { false, true }, recents.Select(r => r.isRemoveRecentsItem));
        }
    }
}
