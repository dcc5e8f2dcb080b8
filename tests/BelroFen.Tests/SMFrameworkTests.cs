/*
 * Checks the framework layer the app stands on: startup, the view factory, navigation, page
 * binding, property change notification, the SQLite repository and the URL rule. Start sets up a
 * fresh HOME, runs AppInitializer, which fills the static Bootstrapper.Container, and returns the
 * SellaNorApp it built. Later tests resolve the navigator, view factory and repositories from that
 * container. Tests that build or show pages run their body through OnMain so that Xamarin.Forms
 * objects are touched on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using FluentValidation;
using SMFramework;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Factory;
using SMFramework.Navigation;
using SMFramework.Repositories;
using SMFramework.Validators;
using SMFramework.ViewModels;
using SMFramework.Views;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    public class SMFrameworkTests
    {
        // A view model that records what the framework calls on it.
        public class StepVM : BaseViewModel
        {
            /// <summary>
            /// The order of entries shows the order in which the framework called the hooks.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// This public field is the backing store that SetProperty updates by reference.
            /// </summary>
            public int Value;

            public int Counter
            {
                get { return Value; }
                // The change event names Counter, as SetPropertyNotifiesOnChangeOrWhenForced
                // expects.
                set { SetProperty(ref Value, value); }
            }

            /// <summary>
            /// The final true forces a change notification even when the value does not change.
            /// </summary>
            public void ForceCounter(int value) => SetProperty(ref Value, value, nameof(Counter), true);

            protected override void OnStart() => Calls.Add("start");

            /// <summary>
            /// The parameter is recorded before the base call, so the record shows it arrived
            /// before OnStart.
            /// </summary>
            public override Task ReceiveParam(object parameter)
            {
                Calls.Add("param " + parameter);
                return base.ReceiveParam(parameter);
            }

            public override Task OnAppearing()
            {
                Calls.Add("appearing");
                return base.OnAppearing();
            }
        }

        /// <summary>
        /// An empty page that the navigator test registers against StepVM.
        /// </summary>
        public class StepView : BaseContentPage { }

        // The app as it starts: tables, container, pages, SellaNorApp; a fresh personal folder.
        static SellaNorApp Start()
        {
            // HOME is set before the settings and database are created, so both land in an empty
            // folder.
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
            Forms.Init(null, null);
            // The cast holds because AppInitializer builds this app's SellaNorApp.
            return (SellaNorApp)new AppInitializer(new AppSettings()).Application;
        }

        /// <summary>
        /// Forms is initialised on the calling thread first, and the work then runs through
        /// Device.InvokeOnMainThreadAsync. The returned task is what xUnit awaits.
        /// </summary>
        static Task OnMain(Func<Task> work)
        {
            Forms.Init(null, null);
            return Device.InvokeOnMainThreadAsync(work);
        }

        [Fact]
        public Task AppInitializerCreatesTheTablesAndTheApplication() => OnMain(async () =>
        {
            SellaNorApp app = Start();

            // With no session the application opens on the login page, inside a navigation page.
            Assert.IsType<LoginVM>(((NavigationPage)app.Init().MainPage).CurrentPage.BindingContext);
            // Resolves the connection under the app's database name from the container that Start
            // filled.
            SQLite.SQLiteConnection db = Bootstrapper.Container.Resolve<ISQLiteDatabase>().GetConnection(AppResources.DatabaseName);
            // Counts only the tables created at startup; SQLite's own internal tables, whose names
            // start with "sqlite_", are excluded.
            Assert.Equal(14, db.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'"));
            // The Signal table exists and has columns.
            Assert.NotEmpty(db.GetTableInfo(nameof(Signal)));
        });

        [Fact]
        public Task MainPageOpensTheDefaultOptionSelected() => OnMain(async () =>
        {
            SellaNorApp app = Start();
            Page presented = null;
            // The event hands out the page being presented, so the assert below can compare it to
            // MainPage.
            app.MainPageIsPresented += page => presented = page;
            // The default option decides which view model the detail opens on.
            MenuOptions.SetDefaultVM<ErrorVM>();

            SellaNorApp.GoToMainPage();

            var root = Assert.IsType<RootView>(app.MainPage);
            Assert.Same(root, presented);
            Assert.IsType<ErrorVM>(((NavigationPage)root.Detail).CurrentPage.BindingContext);
            // RootView keeps the page it is showing in a static field.
            Assert.IsType<ErrorView>(RootView.actualPage);
            Assert.True(MenuOptions.OPTIONS[typeof(ErrorVM)].IsSelected);
            Assert.False(MenuOptions.OPTIONS[typeof(HierarchyVM)].IsSelected);
        });

        [Fact]
        public Task NavigatorHandsTheParameterStartsAndPushesOnTheDetail() => OnMain(async () =>
        {
            Start();
            // Without this mapping the navigator could not build a page for StepVM.
            Bootstrapper.Container.Resolve<IViewFactory>().Register<StepVM, StepView>();
            MenuOptions.SetDefaultVM<ErrorVM>();
            SellaNorApp.GoToMainPage();
            var detail = ((MasterDetailPage)Application.Current.MainPage).Detail.Navigation;
            var vm = new StepVM();

            // The explicit instance lets the test read the calls made on that very view model.
            await Bootstrapper.Container.Resolve<INavigator>().PushAsyncWithParameter(7, vm);

            // The parameter arrives before OnStart runs.
            Assert.Equal(new[] { "param 7", "start" }, vm.Calls);
            // Index 1, because index 0 holds the default error page opened by GoToMainPage.
            Assert.Same(vm, detail.NavigationStack[1].BindingContext);
            // Navigation set the view model's Navigator, and popping leaves only the first page.
            await vm.Navigator.PopAsync();
            Assert.Single(detail.NavigationStack);
        });

        [Fact]
        public Task PageShowsTheTitleAndForwardsAppearing() => OnMain(async () =>
        {
            var vm = new StepVM { Title = "Steps" };
            var page = new StepView { BindingContext = vm };

            // Raises Appearing as the platform would when the page is shown.
            page.SendAppearing();

            Assert.Equal("Steps", page.Title);
            Assert.Equal(new[] { "appearing" }, vm.Calls);
        });

        [Fact]
        public void SetPropertyNotifiesOnChangeOrWhenForced()
        {
            var vm = new StepVM();
            var changes = new List<string>();
            vm.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // The first assignment changes the value and notifies once, the second repeats the
            // value and stays silent, and the forced call notifies again, giving two events.
            vm.Counter = 1;
            vm.Counter = 1;
            vm.ForceCounter(1);

            Assert.Equal(new[] { "Counter", "Counter" }, changes);
        }

        [Fact]
        public async Task RepositoryRoundTripsAModelThroughSQLite()
        {
            // Start is needed only to fill the container and create the tables.
            Start();
            var repository = Bootstrapper.Container.Resolve<IRealTimeRepository>();

            await repository.InsertAsync(new RealTimeValue { TAG = "PT-101", FormattedValue = "12.5 bar", Moment = new DateTime(2024, 5, 1, 8, 30, 0) });

            // The record is found again by its TAG.
            RealTimeValue stored = await repository.FindAsync("PT-101");
            Assert.Equal("12.5 bar", stored.FormattedValue);
            Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 0), stored.Moment);
            Assert.Equal(1, repository.ExecuteScalar<int>("SELECT COUNT(*) FROM RealTimeValue", 1));
            // The table is emptied, so the same lookup now gives null.
            repository.DeleteRecords();
            Assert.Null(await repository.FindAsync("PT-101"));
        }

        class ServerRule : AbstractValidator<string>
        {
            /// <summary>
            /// URL() is the framework's rule extension for server addresses.
            /// </summary>
            public ServerRule() { RuleFor(s => s).URL(); }
        }

        /// <summary>
        /// A scheme is optional, and a port and path are allowed. The ftp scheme and a space in the
        /// host are rejected.
        /// </summary>
        [Theory]
        [InlineData("http://127.0.0.1:5080", true)]
        [InlineData("plant.example.com:8080/api", true)]
        [InlineData("ftp://plant.example.com", false)]
        [InlineData("http://bad host", false)]
        public void UrlRuleTakesServerAddresses(string server, bool valid)
        {
            Assert.Equal(valid, new ServerRule().Validate(server).IsValid);
        }
    }
}
