using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ActivityThread = Android.App.ActivityThread;
using Android.Content;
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
    public class DashboardTests : IDisposable
    {
        public void Dispose() => Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

        [Fact]
        public async Task AButtonTileIsLoadedAtOnceAndAnAssetTileOpensItsAssetTreeAsAPushedPage()
        {
            var home = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            var server = SellaNorServer.Server.Start("http://127.0.0.1:0");
            try
            {
                Forms.Init(null, null);
                await Device.InvokeOnMainThreadAsync(() => new AppInitializer(new AppSettings()));
                ActivityThread.StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
                var login = await LoginTests.Until(() => ((Application.Current?.MainPage as NavigationPage)?.CurrentPage as LoginView)?.BindingContext as LoginVM);
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    login.URL = SellaNorServer.Server.Address(server);
                    login.Username = login.Password = "demo";
                    login.LoginCommand.Execute(null);
                });
                var root = await LoginTests.Until(() => Application.Current.MainPage as RootView);

                // The Equipment node (17) of the server's data is an asset leaf.
                var tile = new ElementoDashboard { Id_Elemento_Jerarquia = "17", Id_Tipo_Jerarquia = "593", EsHoja = true, Titulo = "Equipment", TipoDocumento = (int)WidgetType.Button };
                await Device.InvokeOnMainThreadAsync(() => new DashboardCellView { BindingContext = tile });
                Assert.True(tile.finishedLoading);

                await Device.InvokeOnMainThreadAsync(() => tile.TapCommand.Execute(null));
                var assets = await LoginTests.Until(() => ((root.Detail as NavigationPage)?.CurrentPage?.BindingContext as HierarchyVM)?.Hierarchies);
                Assert.Equal(new[] { "Pump P-1", "Tank T-1" }, assets.Select(h => h.Nombre));
                Assert.False(new AppSettings().IsRoot);
            }
            finally
            {
                await server.StopAsync();
            }
        }
    }
}
