using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using BelroFen.Models;
using BelroFen.Resources;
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
            public readonly List<string> Calls = new List<string>();
            public int Value;

            public int Counter
            {
                get { return Value; }
                set { SetProperty(ref Value, value); }
            }

            public void ForceCounter(int value) => SetProperty(ref Value, value, nameof(Counter), true);

            protected override void OnStart() => Calls.Add("start");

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

        public class StepView : BaseContentPage { }
        public class ShellVM : BaseViewModel { }
        public class MenuVM : BaseMenuViewModel
        {
            public static readonly MenuOptionItem First = MenuOptionItem.Init<ShellVM>("first");
            public static readonly MenuOptionItem Steps = MenuOptionItem.Init<StepVM>("steps");
            public MenuVM() : base(new List<MenuOptionItem> { First, Steps }) { }
        }
        public class MenuView : BaseMenuView { public MenuView() : base(new MenuStyleConfiguration(), "") { } }
        public class ShellView : BaseMasterDetailPage<MenuVM, MenuView> { public ShellView() : base(Color.Blue, Color.White) { } }
        public class TestApp : BaseApplicationWithLogin<StepVM, ShellVM> { public TestApp() : base(true, false, Color.Blue, Color.White) { } }

        public class TestInitializer : BaseAppInitializer
        {
            public TestInitializer() { Init(); }
            protected override void InitializeDatabase() { }
            protected override void RegisterIoCAppModules() { }
            protected override void RegisterViews(IViewFactory viewFactory)
            {
                viewFactory.Register<StepVM, StepView>();
                viewFactory.Register<ShellVM, ShellView>();
            }
            protected override Application GetApplication() => new TestApp();
        }

        static Task OnMain(Func<Task> work)
        {
            Forms.Init(null, null);
            return Device.InvokeOnMainThreadAsync(work);
        }

        [Fact]
        public Task MainPageOpensTheDefaultOptionStartedAndSelected() => OnMain(async () =>
        {
            var app = (TestApp)new TestInitializer().Application;
            Page presented = null;
            app.MainPageIsPresented += page => presented = page;
            MenuVM.Steps.IsDefaultOption = true;

            TestApp.GoToMainPage();

            var shell = Assert.IsType<ShellView>(app.MainPage);
            Assert.Same(shell, presented);
            var vm = (StepVM)((NavigationPage)shell.Detail).CurrentPage.BindingContext;
            Assert.Equal(new[] { "start" }, vm.Calls);
            Assert.True(MenuVM.Steps.IsSelected);
            Assert.False(MenuVM.First.IsSelected);
            Assert.IsType<StepView>(ShellView.actualPage);
        });

        [Fact]
        public Task NavigatorHandsTheParameterStartsAndPushesOnTheDetail() => OnMain(async () =>
        {
            new TestInitializer();
            TestApp.GoToMainPage();
            var detail = ((MasterDetailPage)Application.Current.MainPage).Detail.Navigation;
            var vm = new StepVM();

            await Bootstrapper.Container.Resolve<INavigator>().PushAsyncWithParameter(7, vm);

            Assert.Equal(new[] { "param 7", "start" }, vm.Calls);
            Assert.Same(vm, detail.NavigationStack[1].BindingContext);
            await vm.Navigator.PopAsync();
            Assert.Single(detail.NavigationStack);
        });

        [Fact]
        public Task PageShowsTheTitleAndForwardsAppearing() => OnMain(async () =>
        {
            new TestInitializer();
            var vm = new StepVM { Title = "Steps" };
            var page = new StepView { BindingContext = vm };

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

            vm.Counter = 1;
            vm.Counter = 1;
            vm.ForceCounter(1);

            Assert.Equal(new[] { "Counter", "Counter" }, changes);
        }

        [Fact]
        public async Task RepositoryRoundTripsAModelThroughSQLite()
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
            var database = new SQLiteDatabase();
            database.GetConnection(AppResources.DatabaseName).CreateTable<RealTimeValue>();
            IRealTimeRepository repository = new RealTimeRepository(database);

            await repository.InsertAsync(new RealTimeValue { TAG = "PT-101", FormattedValue = "12.5 bar", Moment = new DateTime(2024, 5, 1, 8, 30, 0) });

            RealTimeValue stored = await repository.FindAsync("PT-101");
            Assert.Equal("12.5 bar", stored.FormattedValue);
            Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 0), stored.Moment);
            Assert.Equal(1, repository.ExecuteScalar<int>("SELECT COUNT(*) FROM RealTimeValue", 1));
            repository.DeleteRecords();
            Assert.Null(await repository.FindAsync("PT-101"));
        }

        class ServerRule : AbstractValidator<string>
        {
            public ServerRule() { RuleFor(s => s).URL(); }
        }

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
