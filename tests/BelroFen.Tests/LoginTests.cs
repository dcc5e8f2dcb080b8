using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ActivityThread = Android.App.ActivityThread;
using Android.Content;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    public class LoginTests : IDisposable
    {
        // As on the device, the app's Android part is loaded before Forms starts (in any test) and
        // registers its [assembly: Dependency] services.
        [ModuleInitializer]
        internal static void LoadTheApp()
        {
            Assembly.Load("BelroFen.Droid");
            // The server stand-in runs in this process and shares its thread pool with the app,
            // whose calls that wait on a request (GetWebInfo, the offline check) would starve it
            // on a machine with few cores; on the phone the server is another machine.
            ThreadPool.SetMinThreads(64, 64);
        }

        // The app's process ends with the test, so that the next start is a new one.
        public void Dispose() => Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

        internal static async Task<T> Until<T>(Func<T> probe) where T : class
        {
            for (int i = 0; i < 300; i++)
            {
                var value = await Device.InvokeOnMainThreadAsync(probe);
                if (value != null)
                {
                    return value;
                }
                await Task.Delay(100);
            }
            throw new TimeoutException();
        }

        [Fact]
        public async Task LoginStoresTheTokenAndOpensTheMainPageOrShowsInvalidCredentials()
        {
            var home = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            var server = SellaNorServer.Server.Start("http://127.0.0.1:0");
            try
            {
                // As Android starts the launcher activity (MainActivity); AppInitializer.Instance
                // is made here as on a fresh start, since other tests leave theirs.
                Forms.Init(null, null);
                await Device.InvokeOnMainThreadAsync(() => new AppInitializer(new AppSettings()));
                ActivityThread.StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
                var vm = await Until(() => ((Application.Current?.MainPage as NavigationPage)?.CurrentPage as LoginView)?.BindingContext as LoginVM);
                var toasts = new List<string>();
                UserDialogs.Instance.Toasts.CollectionChanged += (s, e) => toasts.AddRange(e.NewItems?.OfType<Toast>().Select(t => t.Message) ?? new string[0]);

                await Device.InvokeOnMainThreadAsync(() =>
                {
                    vm.URL = SellaNorServer.Server.Address(server);
                    vm.Username = "demo";
                    vm.Password = "wrong";
                    vm.LoginCommand.Execute(null);
                });
                await Until(() => toasts.FirstOrDefault());
                Assert.Equal(new[] { AppResources.InvalidCredentials }, toasts);
                Assert.Empty(new AppSettings().Token);

                await Device.InvokeOnMainThreadAsync(() =>
                {
                    vm.Password = "demo";
                    vm.LoginCommand.Execute(null);
                });
                await Until(() => Application.Current.MainPage as RootView);
                Assert.NotEmpty(new AppSettings().Token);
            }
            finally
            {
                await server.StopAsync();
            }
        }
    }

    public class OAuthLoginTests : TestApp
    {
        // With the OAuth switch on and the OAuth server filled, LOG IN signs in on the server's
        // sign-in page (its OAuth user, demo), whose redirect to the app reaches the home page.
        [Fact]
        public async Task OAuthLoginOpensTheHomePageOfTheSignedInUser()
        {
            new AppSettings { OAuthEnabled = true, OAuthServer = SellaNorServer.Server.Address(server) };
            var root = await LoggedIn(null);
            await Until(() => (root.Detail as NavigationPage)?.CurrentPage as DashboardView);
            Assert.Equal("demo", new AppSettings().Usuario);
        }
    }
}
