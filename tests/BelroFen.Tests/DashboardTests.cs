/*
 * Checks back navigation between the home dashboard, a dashboard opened from one of its tiles and
 * the app's background state, and a button tile that loads at once and opens its asset tree. Both
 * tests act on the main thread through Device.InvokeOnMainThreadAsync, then wait on probes that
 * give null until the expected page or state appears.
 */
using System.Linq;
using System.Threading.Tasks;
using ActivityThread = Android.App.ActivityThread;
using BelroFen.Controls;
using BelroFen.Models;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using SellaNor.Enums.Dashboards;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    // Dashboard tiles, in the app started as the launcher does and logged in against the server
    // stand-in in-process.
    public class DashboardTests : TestApp
    {
        [Fact]
        public async Task BackOnADashboardOpenedFromATileGoesBackAndOnTheMenusHomePageMinimizesTheApp()
        {
            var root = await SignedIn();
            var home = ((NavigationPage)root.Detail).CurrentPage;
            // The Operations tile's command pushes its dashboard onto the detail stack; the wait
            // ends once another page is on top.
            await Device.InvokeOnMainThreadAsync(() => ((DashboardVM)home.BindingContext).Elements.First(e => e.Titulo == "Operations").TapCommand.Execute(null));
            await Until(() => ((NavigationPage)root.Detail).CurrentPage != home ? root : null);
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            await Until(() => ((NavigationPage)root.Detail).CurrentPage == home ? root : null);

            // Opened from the menu, the dashboard is the home page, where back sends the app to
            // the background instead of popping a page.
            await Open<DashboardView>(root, typeof(DashboardVM));
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());

            await Until(() => ActivityThread.InBackground ? root : null);
        }

        [Fact]
        public async Task AButtonTileIsLoadedAtOnceAndAnAssetTileOpensItsAssetTreeAsAPushedPage()
        {
            var root = await LoggedIn("demo");

            // The Equipment node (17) of the server's data is an asset leaf.
            var tile = new ElementoDashboard { Id_Elemento_Jerarquia = "17", Id_Tipo_Jerarquia = "593", EsHoja = true, Titulo = "Equipment", TipoDocumento = (int)WidgetType.Button };
            // Building the cell with the tile as binding context is enough to load a button tile,
            // so finishedLoading is already true afterwards.
            await Device.InvokeOnMainThreadAsync(() => new DashboardCellView { BindingContext = tile });
            Assert.True(tile.finishedLoading);

            await Device.InvokeOnMainThreadAsync(() => tile.TapCommand.Execute(null));
            var assets = await Until(() => ((root.Detail as NavigationPage)?.CurrentPage?.BindingContext as HierarchyVM)?.Hierarchies);
            Assert.Equal(new[] { "Pump P-1", "Tank T-1" }, assets.Select(h => h.Nombre));
            // Opening an asset tree from a tile leaves IsRoot false in the stored settings.
            Assert.False(new AppSettings().IsRoot);
        }
    }
}
