/*
 * Boots the app on top of the framework's base initializer, with overrides that supply the
 * app-specific steps: creating the SQLite tables, adding the Autofac module, pairing view models
 * with pages and building the SellaNorApp. InitializeDatabase resolves the database from
 * Bootstrapper.Container, so the container must already be built when it runs. The settings given
 * to the constructor reach the app only through GetApplication.
 */
using System;
using Autofac;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.Views;
using SMFramework;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Factory;
using Xamarin.Forms;
using BelroFen.ViewModels;

namespace BelroFen
{
    public class AppInitializer : BaseAppInitializer
    {
        /// <summary>
        /// Settings handed in by the caller; only GetApplication reads them, when it builds the
        /// app.
        /// </summary>
        IAppSettings _appSettings;
        public AppInitializer(IAppSettings appSettings)
        {
            // Assigned before base.Init() so that the field is already set if Init reaches
            // GetApplication or another override during construction.
            _appSettings = appSettings;
            base.Init();
        }

        /// <summary>
        /// Hides the base Instance. It returns the existing base instance when there is one;
        /// otherwise it constructs a new initializer with default AppSettings, which runs Init
        /// through the constructor.
        /// </summary>
        public new static BaseAppInitializer Instance
        {
            get { return BaseAppInitializer.Instance ?? new AppInitializer(new AppSettings()); }
        }

        protected override void InitializeDatabase()
        {
            // Resolving needs the built container. Each CreateTables call then asks this object
            // for the connection named by AppResources.DatabaseName.
            ISQLiteDatabase database = Bootstrapper.Container.Resolve<ISQLiteDatabase>();

            // One table per model type, created in this order; a model that needs local storage
            // needs its own line here.
            CreateTables<BaseClient>(database);
            CreateTables<Notification>(database);
            CreateTables<Hierarchy>(database);
            CreateTables<Signal>(database);
            CreateTables<PuntoCampoExtra>(database);
            CreateTables<Document>(database);
            CreateTables<ElementoDashboard>(database);
            CreateTables<DTODashboardTransition>(database);
            CreateTables<RealTimeValue>(database);
            CreateTables<MarkItem>(database);
            CreateTables<Severity>(database);
            CreateTables<Alarm>(database);
            CreateTables<AlarmFilter>(database);
            CreateTables<AssetNode>(database);
        }

        protected void CreateTables<T>(ISQLiteDatabase database)
        {
            // If creating the table fails for any reason, the table is dropped and created again,
            // which discards every stored row of type T. An exception from the drop or from the
            // second create is not caught and leaves the method.
            try
            {
                database.GetConnection(AppResources.DatabaseName).CreateTable<T>();
            }
            catch (Exception ex)
            {
                database.GetConnection(AppResources.DatabaseName).DropTable<T>();
                database.GetConnection(AppResources.DatabaseName).CreateTable<T>();
            }
        }

        protected override void RegisterIoCAppModules()
        {
            // Registers DependenciesModule's types with the builder, which must happen before the
            // container is built.
            Bootstrapper.ContainerBuilder.RegisterModule<DependenciesModule>();
        }

        protected override void RegisterViews(IViewFactory viewFactory)
        {
            // Each line pairs a view model type with the page the view factory creates for it.
            viewFactory.Register<LoginVM, LoginView>();
            viewFactory.Register<RootVM, RootView>();
            viewFactory.Register<ExternalSettingsVM, ExternalSettingsView>();
            viewFactory.Register<SignalsVM, SignalsView>();
            viewFactory.Register<LogoutVM, LogoutView>();
            viewFactory.Register<NotificationsVM, NotificationsView>();
            viewFactory.Register<HierarchyVM, HierarchyView>();
            viewFactory.Register<NotificationDetailsVM, NotificationDetailsView>();
            viewFactory.Register<SignalDetailsVM, SignalDetailsView>();
            viewFactory.Register<DocumentVM, DocumentView>();
            viewFactory.Register<SellaNorBaseViewModel, SellaNorBaseContentPage>();
            viewFactory.Register<SearchVM, SearchView>();
            viewFactory.Register<FilterDatesVM, FilterDatesView>();
            viewFactory.Register<DashboardVM, DashboardView>();
            viewFactory.Register<GraphsVM, GraphsView>();
            viewFactory.Register<InitPageVM, InitPageView>();
            viewFactory.Register<ScanVM, ScanView>();
            viewFactory.Register<DeleteDataVM, DeleteDataView>();
            viewFactory.Register<ErrorVM, ErrorView>();
            viewFactory.Register<ReportsVM, ReportsView>();
            viewFactory.Register<CalendarVM, CalendarView>();
            viewFactory.Register<AlarmsVM, AlarmsView>();
            viewFactory.Register<AlarmDetailsVM, AlarmDetailsView>();
            viewFactory.Register<ParamsWebPartVM, ParamsWebPartView>();
            viewFactory.Register<SignalsSearchVM, SignalsSearchView>();
            viewFactory.Register<FilterAlarmsVM, FilterAlarmsView>();
        }

        protected override Application GetApplication()
        {
            // Hands the constructor's settings to the new app; each call creates a new
            // SellaNorApp.
            return new SellaNorApp(_appSettings);
        }
    }
}
