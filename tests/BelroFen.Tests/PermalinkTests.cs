/*
 * Sends the signed-in app two kinds of input. One is Android view intents carrying sellanor links.
 * The other is QR text handed to the scan page's ZXingScannerView through Deliver. Shown then
 * polls on the main thread through LoginTests.Until, which tries 300 times, 100 ms apart, before
 * throwing TimeoutException. It returns the detail's top page once that page's view model has the
 * expected title.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ActivityThread = Android.App.ActivityThread;
using Android.Content;
using BelroFen.Resources;
using BelroFen.ViewModels;
using BelroFen.Views;
using SMFramework.ViewModels;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using Xunit;

namespace BelroFen.Tests
{
    // Links and QR permalinks handed to the running app, signed in as demo against the server
    // stand-in (node 14 is the dashboard "Operations", 15 the alarm node "Plant alarms", 16 the
    // point group "Pumping station").
    public class PermalinkTests : TestApp
    {
        // The page on top of the main page's detail once its view model has the title given.
        static Task<Page> Shown(string title) => LoginTests.Until(() =>
            ((Application.Current.MainPage as RootView)?.Detail as NavigationPage)?.CurrentPage is Page page
                && (page.BindingContext as BaseViewModel)?.Title == title ? page : null);

        [Fact]
        public async Task DeepLinksOpenTheLinkedDashboardAndAlarms()
        {
            // The two links are started one after the other on the running app, and each Shown
            // waits for its own title.
            await LoggedIn("demo");

            // The query carries the node id and the kind of page to open for it.
            ActivityThread.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("sellanor://elements?id=14&page=dashboards")));
            Assert.IsType<DashboardView>(await Shown("Operations"));

            ActivityThread.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("sellanor://elements?id=15&page=alarms")));
            Assert.IsType<AlarmsView>(await Shown("Plant alarms"));
        }

        [Fact]
        public async Task AfterADashboardLinkTheMenusFavoritesKeepTheirTitle()
        {
            var root = await LoggedIn("demo");
            ActivityThread.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("sellanor://elements?id=14&page=dashboards")));
            await Shown("Operations");

            // The link has already pushed a dashboard titled Operations, and the menu's Favorites
            // page must still show its own resource title after it.
            var favorites = await Favorites(root);

            Assert.Equal(AppResources.Favorites, ((SignalsVM)favorites.BindingContext).Title);
        }

        [Fact]
        public async Task ScannedPointGroupPermalinkOpensItsSignals()
        {
            var root = await LoggedIn("demo");
            // The menu option registered for ScanVM is opened on the main thread, as a menu tap
            // would.
            await Device.InvokeOnMainThreadAsync(() => root.NavigateTo(MenuOptions.OPTIONS[typeof(ScanVM)]));
            // The e parameter is Base64 of "id|name" with '+', '/' and '=' swapped for '-', '_'
            // and '~', so the value holds no characters that need escaping in a query.
            var id = Convert.ToBase64String(Encoding.UTF8.GetBytes("16|Pumping station")).Replace('+', '-').Replace('/', '_').Replace('=', '~');

            // Held in front of the camera until the page has appeared and the scanner reads it.
            await LoginTests.Until(() => (((NavigationPage)root.Detail).CurrentPage as ScanView)?.Content is Grid grid
                && grid.Children.OfType<ZXingScannerView>().Single().Deliver(SellaNorServer.Server.Address(server) + "/Permalink?p=pointsgroup&e=" + id) ? grid : null);

            Assert.IsType<SignalsView>(await Shown("Pumping station"));
        }

        [Fact]
        public async Task LeavingTheScanPageStopsTheCamera()
        {
            var root = await SignedIn();
            var scan = await Open<ScanView>(root, typeof(ScanVM));
            var scanner = Tree(scan).OfType<ZXingScannerView>().Single();
            // This waits for IsScanning first, so the false from Deliver below can only come from
            // leaving the page and not from a camera that never started.
            await LoginTests.Until(() => scanner.IsScanning ? scanner : null);
            bool gone = false;
            // The handler is attached before the back press so that the Disappearing event cannot
            // be missed.
            scan.Disappearing += (s, e) => gone = true;

            // OnBackPressed runs on the main thread, as the hardware back button would.
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            await LoginTests.Until(() => gone ? scan : null);

            // Deliver returns false when the view is not scanning and analyzing or has no
            // OnScanResult handler, so false shows the scanner can no longer raise a result.
            Assert.False(await Device.InvokeOnMainThreadAsync(() => scanner.Deliver(SellaNorServer.Server.Address(server) + "/Permalink?p=pointsgroup&e=MTY~")));
        }
    }
}
