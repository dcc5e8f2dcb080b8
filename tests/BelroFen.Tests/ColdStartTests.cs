using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using BelroFen.Services.Settings;
using BelroFen.Views;
using Xamarin.Forms;
using Xunit;
using Application = Xamarin.Forms.Application;

namespace BelroFen.Tests
{
    // The app's start as Android makes it: MainActivity with the launcher intent, through the
    // Android stand-in. Each test is a new process on a phone with empty storage.
    public class ColdStartTests : IDisposable
    {
        public ColdStartTests()
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
            Forms.Init(null, null);
        }

        public void Dispose() => Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

        // The page the app shows once the launcher has started it. In a new process the app's
        // initializer is made at its first use, so it is made anew here.
        static Task<Page> ColdStart()
        {
            new AppInitializer(new AppSettings());
            ActivityThread.StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage);
        }

        static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task WithoutAStoredTokenTheLoginPageShows()
        {
            var page = Assert.IsType<NavigationPage>(await ColdStart());

            Assert.IsType<LoginView>(page.CurrentPage);
        }

        [Fact]
        public async Task WithAStoredTokenWhileOfflineTheMainPageShowsTheDashboard()
        {
            new AppSettings { Server = "http://127.0.0.1", Port = ClosedPort().ToString(), Token = "stored-token" };

            var root = Assert.IsType<RootView>(await ColdStart());

            Assert.IsType<DashboardView>(Assert.IsType<NavigationPage>(root.Detail).CurrentPage);
        }

        [Fact]
        public async Task WithAStoredOAuthTokenWhileTheServerIsUnreachableTheMainPageShows()
        {
            new AppSettings { Server = "http://127.0.0.1", Port = ClosedPort().ToString(), Token = "stored-token", OAuthEnabled = true };

            Assert.IsType<RootView>(await ColdStart());
            Assert.Equal("stored-token", new AppSettings().Token);
        }
    }
}
