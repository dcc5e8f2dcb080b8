using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ActivityThread = Android.App.ActivityThread;
using Android.Content;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace BelroFen.Tests
{
    // The app as the device runs it: new storage, the server stand-in in-process on a free
    // loopback port, and the app's process ended after each test.
    public abstract class TestApp : IDisposable
    {
        protected readonly WebApplication server;

        protected TestApp()
        {
            var home = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            server = SellaNorServer.Server.Start("http://127.0.0.1:0");
        }

        public void Dispose()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            // The process's end takes the token of a login not remembered with it.
            BelroFen.Helpers.ApiHelper.Token = string.Empty;
            server.StopAsync().Wait();
        }

        protected static Task<T> Until<T>(Func<T> probe) where T : class => LoginTests.Until(probe);

        protected static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        // A change made on the server elsewhere by the signed-in user (with the app's stored token).
        protected async Task PutElsewhere(string call)
        {
            var client = new HttpClient { BaseAddress = new Uri(SellaNorServer.Server.Address(server)) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", new AppSettings().Token);
            (await client.PutAsync(call, null)).EnsureSuccessStatusCode();
        }

        // The app started by the launcher for a user who has logged in before (the token asked
        // of the server, as the login page does).
        protected async Task<RootView> SignedIn(string user = "demo")
        {
            var address = new Uri(SellaNorServer.Server.Address(server));
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["userName"] = user, ["password"] = user });
            var answer = await new HttpClient().PostAsync(new Uri(address, "api/Token"), form);
            new AppSettings { Server = "http://127.0.0.1", Port = address.Port.ToString(), Token = (string)JObject.Parse(await answer.Content.ReadAsStringAsync())["access_token"] };
            Forms.Init(null, null);
            await Device.InvokeOnMainThreadAsync(() => new AppInitializer(new AppSettings()));
            ActivityThread.StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
            var root = await Until(() => Application.Current?.MainPage as RootView);
            // Once the home page has its dashboards and its alarm tile (on the second screen) its
            // alarms, they are stored, as a user would see them before going on.
            await Until(() => ((root.Detail as NavigationPage)?.CurrentPage?.BindingContext as DashboardVM)?.Elements2?.FirstOrDefault(e => e.ViewModelAlarms?.Alarms?.Count > 0));
            return root;
        }

        // The app started by the launcher and logged in on its login page.
        protected async Task<RootView> LoggedIn(string user)
        {
            Forms.Init(null, null);
            await Device.InvokeOnMainThreadAsync(() => new AppInitializer(new AppSettings()));
            ActivityThread.StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
            return await LogIn(user);
        }

        // The login page's form filled in for a user and sent.
        protected async Task<RootView> LogIn(string user)
        {
            var login = await Until(() => ((Application.Current?.MainPage as NavigationPage)?.CurrentPage as LoginView)?.BindingContext as LoginVM);
            await Device.InvokeOnMainThreadAsync(() =>
            {
                login.URL = SellaNorServer.Server.Address(server);
                login.Username = login.Password = user;
                login.LoginCommand.Execute(null);
            });
            return await Until(() => Application.Current.MainPage as RootView);
        }

        // The Favorites page once its two signals are shown (and so stored).
        protected static async Task<SignalsView> Favorites(RootView root)
        {
            var page = await Open<SignalsView>(root, typeof(SignalsVM));
            return await Until(() => ((SignalsVM)page.BindingContext).Signals.Count == 2 ? page : null);
        }

        // The menu's page of a view model.
        protected static async Task<T> Open<T>(RootView root, Type viewModel) where T : Page
        {
            await Device.InvokeOnMainThreadAsync(() => root.NavigateTo(MenuOptions.OPTIONS[viewModel]));
            return await Until(() => (root.Detail as NavigationPage)?.CurrentPage as T);
        }
    }
}
